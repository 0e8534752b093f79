using System;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces
{
    /// <summary>
    /// Runs the states of a state context and reports their responses.
    /// </summary>
    internal interface IStateController
    {
        /// <summary>
        /// Gets the responses of all states run.
        /// </summary>
        IObservable<IResponse> Observable { get; }

        /// <summary>
        /// Runs the current state, and the following ones as each completes.
        /// </summary>
        void Run();
    }
}
