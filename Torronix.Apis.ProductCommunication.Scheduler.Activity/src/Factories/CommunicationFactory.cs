using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Exceptions;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Factories
{
    /// <summary>
    /// Communication factory class that manages the communication holders (communication and connection adapters).
    /// </summary>
    internal class CommunicationFactory : ICommunicationFactory
    {
        private readonly ILog log;
        /// <summary>
        /// Set only by CreateProductCommunicationAdapterHolders; until then release and
        /// authenticate steps are skipped because the type checks fail on null.
        /// </summary>
        private ICommunicationInterfaceAdapter communicationInterfaceAdapter;

        /// <summary>
        /// Returns the current communication mapping.
        /// </summary>
        public Dictionary<Protocols, ICommunicationHolder> ProtocolAdapterMap { get; private set; }

        /// <summary>
        /// Single constructor that creates a dictionary for the protocol adapter map.
        /// </summary>
        /// <param name="log">Logging interface.</param>
        public CommunicationFactory(ILog log) : this(new Dictionary<Protocols, ICommunicationHolder>(), log) { }

        /// <summary>
        /// Constructor which takes in instances for logging interface and a protocol adapter map.
        /// </summary>
        /// <param name="protocolAdapterMap">A mapping for protocol adapters.</param>
        /// <param name="log">Logging interface.</param>
        public CommunicationFactory(Dictionary<Protocols, ICommunicationHolder> protocolAdapterMap, ILog log)
        {
            // The map passed in is used as is, not copied, until
            // CreateProductCommunicationAdapterHolders replaces it.
            ProtocolAdapterMap = protocolAdapterMap;
            this.log = log;
        }

        /// <summary>
        /// This method initiate the this.ProtocolAdapterMap to have all available communication holder. With these communication
        /// holders, the activity tree factory uses these to create the executable.
        /// </summary>
        /// <param name="connectionAdapterInitializer">Adapter initializer needed to initiate the available connections.</param>
        public async Task CreateProductCommunicationAdapterHolders(IConnectionAdapterInitializer connectionAdapterInitializer)
        {
            //  Get the available connections.
            ProtocolAdapterMap = await connectionAdapterInitializer.GetAvailableConnectionAdapters();

            // We need to get the adapter of the comm interface as soon the activity agent in initialized, 
            // so the previous network the CommInterface could be connected is released.
            communicationInterfaceAdapter = connectionAdapterInitializer.CommunicationInterfaceAdapter;
        }

        /// <summary>
        /// Closes any existing and established connections thus far.
        /// </summary>
        public void CloseConnectionAdapter()
        {
            log.Trace(nameof(CloseConnectionAdapter));

            // Closing any existing communication established.
            foreach (var protocol in ProtocolAdapterMap)
            {
                // Only the request-side connection is closed; the connection adapters stay in the
                // map so their carriers can be fetched again on reconnect.
                protocol.Value.ApciFactoryRequests.CloseConnection();
            }

            // Checking if the communication interface supports ICommunicationInterfaceAdapterAuthenticator interface, necessary for 
            // explorer like network setup. In case it supports, call the release method.
            if (communicationInterfaceAdapter is ICommunicationInterfaceAdapterAuthenticator authenticator)
            {
                authenticator.ReleaseCommunicationInterface();
            }
        }

        /// <summary>
        /// This method reconnects the communication layer establishment without an architecture request.
        /// </summary>
        public async Task ReconnectWithoutArchitectureRequest()
        {
            // Closing first releases the communication interface before it is authenticated again
            // below, so the two calls act as a release/acquire pair.
            CloseConnectionAdapter();

            // If the availability is empty.
            if (this.ProtocolAdapterMap.Count == 0)
            {
                // The map is checked after closing, so an empty map still runs the release step
                // before this throws.
                throw new PermanentException("There are no connections to reconnect.");
            }

            // Get the first ICommunicationHolder.
            var protocol = this.ProtocolAdapterMap.FirstOrDefault().Value;

            // Checking if the communication interface supports ICommunicationInterfaceAdapterAuthenticator interface, necessary for 
            // explorer like network setup. In case it supports, call the authenticate method.
            if (communicationInterfaceAdapter is ICommunicationInterfaceAdapterAuthenticator authenticator)
            {
                // The gateway of whichever holder enumerates first is used for authentication; all
                // holders are treated as sharing one interface.
                await authenticator.AuthenticateCommunicationInterface(this.log, protocol.ApciFactoryRequests.Gateway);
            }

            // Fixed 4 second pause between authentication and reopening the connections; it runs
            // even when no authentication took place.
            await Task.Delay(4000);

            // Reuses the protocols found earlier instead of running architecture detection again,
            // then rebinds each holder's requests to a freshly obtained connection.
            foreach (var availability in ProtocolAdapterMap)
            {
                // Get the connection for each protocol.
                availability.Value.ApciFactoryRequests.Connection = availability.Value.ConnectionAdapter.GetConnectionCarrier().Connection;
            }
        }
    }
}
