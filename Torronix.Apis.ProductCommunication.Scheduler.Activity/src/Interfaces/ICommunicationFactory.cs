using System.Collections.Generic;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces
{
    /// <summary>
    /// Holds the communication holder of every protocol available on the product.
    /// </summary>
    internal interface ICommunicationFactory
    {
        /// <summary>
        /// Gets the communication holder of each available protocol.
        /// </summary>
        Dictionary<Protocols, ICommunicationHolder> ProtocolAdapterMap { get; }

        /// <summary>
        /// Closes the established connections.
        /// </summary>
        void CloseConnectionAdapter();

        /// <summary>
        /// Opens the connections again without detecting the architecture anew.
        /// </summary>
        Task ReconnectWithoutArchitectureRequest();
    }
}
