/*
 * Execution queue that accepts adapters for asynchronous execution and keeps the connection
 * protocol as settable state.
 */
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces
{
    /// <summary>
    /// Execution queue
    /// </summary>
    internal interface IQueue
    {
        Protocols ConnectionProtocol { get; set; }

        /// <summary>
        /// Enqueues the queueable for asynchronous execution
        /// </summary>
        /// <param name="adapter">The queueable with adapters</param>
        void EnqueueForExecutionAsync(IAdapter adapter);
    }
}
