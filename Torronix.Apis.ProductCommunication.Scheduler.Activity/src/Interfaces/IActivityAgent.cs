using System;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces
{
    /// <summary>
    /// Runs the activity tree built for one request and streams the responses of its adapters.
    /// </summary>
    internal interface IActivityAgent : IObservable<IResponse>
    {
        /// <summary>
        /// Gets the settings of the request this agent runs.
        /// </summary>
        ActivityAgentMetadata Metadata { get; }

        /// <summary>
        /// Starts running the activity tree.
        /// </summary>
        void ExecuteAsync();
    }
}
