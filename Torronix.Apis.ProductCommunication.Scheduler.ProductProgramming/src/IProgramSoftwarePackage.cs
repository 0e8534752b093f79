using System;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming
{
    /// <summary>
    /// An activity that downloads a software package to the nodes (ECUs).
    /// </summary>
    public interface IProgramSoftwarePackage : IObservable<IResponse>
    {
        /// <summary>
        /// Sends the programming request to the scheduler; the outcome arrives through the subscribers.
        /// </summary>
        void ExecuteAsync();
    }
}
