using System;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.StateController;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates
{
    /// <summary>
    /// One step of a programming flow.
    /// </summary>
    internal interface IState
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Call back to determine if the state can be restored.
        /// </summary>
        /// <returns>True, if the state is restorable; False otherwise.</returns>
        bool IsRestorable();

        /// <summary>
        /// Executes this state.
        /// </summary>
        /// <param name="context">The state context, an <see cref="IProgrammingStateContext"/>.</param>
        /// <returns>An observable stream of the responses of the state.</returns>
        IObservable<IResponse> Execute(IStateContext context);
    }
}
