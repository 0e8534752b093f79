using System.Collections.Generic;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces
{
    /// <summary>
    /// Detects the protocols of the product and opens a connection for each.
    /// </summary>
    internal interface IConnectionAdapterInitializer
    {
        /// <summary>
        /// Gets the adapter of the communication interface the connections go through.
        /// </summary>
        ICommunicationInterfaceAdapter CommunicationInterfaceAdapter { get; }

        /// <summary>
        /// Detects the available protocols and creates a communication holder for each.
        /// </summary>
        /// <returns>The communication holder of each available protocol.</returns>
        Task<Dictionary<Protocols, ICommunicationHolder>> GetAvailableConnectionAdapters();
    }
}
