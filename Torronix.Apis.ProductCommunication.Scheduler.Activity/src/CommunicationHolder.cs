/*
 * Bundles the communication pieces for one protocol: the protocol itself, the APCI request
 * factory, the protocol adapter builder factory, and an optional cache and connection adapter. The
 * values are stored as given and exposed through get-only properties, so they cannot be swapped
 * after construction.
 */
using Torronix.Apis.Cache;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity
{
    internal class CommunicationHolder : ICommunicationHolder
    {
        public IConnectionAdapter ConnectionAdapter { get; }

        public Protocols Protocol { get; }

        public IProtocolAdapterBuilderFactory ProtocolAdapterFactory { get; }

        public IApciFactoryRequests ApciFactoryRequests { get; }

        public ICache Cache { get; }

        /// <summary>
        /// No argument is checked here. Cache and connectionAdapter default to null, so code that
        /// reads those properties must allow for null.
        /// </summary>
        public CommunicationHolder(
            Protocols protocol,
            IApciFactoryRequests apciFactoryRequests,
            IProtocolAdapterBuilderFactory protocolAdapterFactory,
            ICache cache = null,
            IConnectionAdapter connectionAdapter = null)
        {
            ConnectionAdapter = connectionAdapter;
            Protocol = protocol;
            ApciFactoryRequests = apciFactoryRequests;
            ProtocolAdapterFactory = protocolAdapterFactory;
            Cache = cache;
        }
    }
}
