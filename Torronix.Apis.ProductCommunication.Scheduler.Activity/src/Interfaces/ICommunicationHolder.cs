using Torronix.Apis.Cache;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces
{
    /// <summary>
    /// The protocol and the adapters used to talk to one product over it.
    /// </summary>
    internal interface ICommunicationHolder
    {
        /// <summary>
        /// Gets the connection adapter of the protocol.
        /// </summary>
        IConnectionAdapter ConnectionAdapter { get; }

        /// <summary>
        /// Gets the protocol.
        /// </summary>
        Protocols Protocol { get; }

        /// <summary>
        /// Gets the factory of the protocol's adapter builders.
        /// </summary>
        IProtocolAdapterBuilderFactory ProtocolAdapterFactory { get; }

        /// <summary>
        /// Gets the APCI requests of the protocol's connection.
        /// </summary>
        IApciFactoryRequests ApciFactoryRequests { get; }

        /// <summary>
        /// Gets the cache shared by the adapters.
        /// </summary>
        ICache Cache { get; }
    }
}
