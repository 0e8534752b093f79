using System;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces
{
    /// <summary>
    /// A queue manager
    /// </summary>
    internal interface IQueueManager
    {
        /// <summary>
        /// Executes the request asynchronously
        /// priority requests are executed first
        /// </summary>
        /// <param name="adapter">The adapter</param>
        /// <returns>An IObservable that on subscription will start the execution</returns>
        IObservable<IResponse> ExecuteAsync(IAdapter adapter);
    }
}
