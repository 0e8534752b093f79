using System;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Scheduler.Parameters
{
    /// <summary>
    /// Writes parameters to one node.
    /// </summary>
    public interface INodeParameterWriter : IObservable<IResponse>
    {
        /// <summary>
        /// Sends the request to the scheduler; the outcome arrives through the observable.
        /// </summary>
        void ExecuteAsync();
    }
}
