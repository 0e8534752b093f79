using System;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.StateController
{
    /// <summary>
    /// The context whose states a state controller runs one after another.
    /// </summary>
    internal interface IStateContext
    {
        /// <summary>
        /// Gets whether the flow has been canceled.
        /// </summary>
        bool IsCanceled { get; }

        /// <summary>
        /// Gets whether the current state is the last one of the flow.
        /// </summary>
        bool IsLastState { get; }

        /// <summary>
        /// Executes the current state.
        /// </summary>
        /// <returns>The responses of the state.</returns>
        IObservable<IResponse> Execute();
    }
}
