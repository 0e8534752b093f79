using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Torronix.Apis.Cache;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Builders;
using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Factories;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Adapter.Common.Parameters;
using Torronix.Apis.ProductCommunication.Adapter.Iso15765.Extensions;
using Torronix.Apis.ProductCommunication.Adapter.Iso15765.Factories;
using Torronix.Apis.ProductCommunication.Adapter.J1587.Extensions;
using Torronix.Apis.ProductCommunication.Adapter.J1587.Factories;
using Torronix.Apis.ProductCommunication.Adapter.J1939.Extensions;
using Torronix.Apis.ProductCommunication.Adapter.J1939.Factories;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Exceptions;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ServicesGateway;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Factories
{
    /// <summary>
    /// Factory class that will return and initialize the connection adapters and its factory and communication holder.
    /// </summary>
    internal class ConnectionAdapterInitializer : IConnectionAdapterInitializer
    {
        private readonly ILog log;
        private readonly IPingAccessGateway pingAccessGateway;
        private readonly ICache cache;

        /// <summary>
        /// Gets the current establish communication interface adapter.
        /// </summary>
        public ICommunicationInterfaceAdapter CommunicationInterfaceAdapter { get; private set; }

        /// <summary>
        /// Creates an instance of the ConnectionAdapterInitializer.
        /// </summary>
        /// <param name="adapterFactory">Communication interface adapter (Ex.: factory adapter that builds its own fact request and identifies the available connection adapters to be built).</param>
        /// <param name="pingAccessGateway">PingAccess gateway interface, responsible for all the API calls for authentication.</param>
        /// <param name="log">Logging interface.</param>
        public ConnectionAdapterInitializer(IAdapterFactory adapterFactory, IPingAccessGateway pingAccessGateway, ILog log)
        {
            // The interface adapter is created once per initializer, so every protocol connection
            // built here shares the same interface.
            CommunicationInterfaceAdapter = adapterFactory.CreateCommunicationInterfaceAdapter();

            this.log = log;
            this.pingAccessGateway = pingAccessGateway;
            this.cache = new LocalCache();
        }

        /// <summary>
        /// Creates an instance of the ConnectionAdapterInitializer.
        /// </summary>
        /// <param name="adapterFactory">Communication interface adapter (Ex.: factory adapter that builds its own fact request and identifies the available connection adapters to be built).</param>
        /// <param name="pingAccessGateway">PingAccess gateway interface, responsible for all the API calls for authentication.</param>
        /// <param name="customPingAccessGateway">Custom PingAccess gateway interface, consists of a custom header in case the combined agent for agent types is being used.</param>
        /// <param name="log">Logging interface.</param>
        public ConnectionAdapterInitializer(IAdapterFactory adapterFactory, IPingAccessGateway pingAccessGateway, IPingAccessGateway customPingAccessGateway, ILog log)
        {
            // The custom gateway is stored and used for authentication and all requests.
            CommunicationInterfaceAdapter = adapterFactory.CreateCommunicationInterfaceAdapter();

            this.log = log;
            this.pingAccessGateway = customPingAccessGateway;
            this.cache = new LocalCache();
        }

        /// <summary>
        /// A public method that generate the communication holder for J1587, Iso15765 and J1939 connection. The protocol supported by the VCI is 
        /// spontaneously identified and be taken in consideration for the final protocol holder map. This method is based off the implicit architecture builder, which 
        /// is the preferred builder for the activity agent.
        /// <para />The architecture detector request is set by default to identify J1587, J1939 and Iso15765 down to a parameter level only.
        /// </summary>
        /// <returns>Returns a collection dictionary containing the protocol as the enumerator paired with the communication holder.</returns>
        public async Task<Dictionary<Protocols, ICommunicationHolder>> GetAvailableConnectionAdapters()
        {
            // Authenticate the communication interface on Mult-agent at the activity agent context.
            if (this.CommunicationInterfaceAdapter is ICommunicationInterfaceAdapterAuthenticator authenticator)
            {
                try
                {
                    // Authentication must finish before detection, because the detector talks
                    // through this same interface adapter.
                    await authenticator.AuthenticateCommunicationInterface(this.log, this.pingAccessGateway);
                }
                catch (Exception ex)
                {
                    // The original failure is kept as the inner exception, so callers see one
                    // exception type for any authentication error.
                    throw new AdapterConnectionException("Authentication of Communication interface failed!", ex);
                }
            }

            // Creating a default architecture detection based off the architecture communication adapter interface.
            IArchitectureDetectorAdapterBuilder architectureBuilder = new ArchitectureDetectorAdapterBuilder(this.CommunicationInterfaceAdapter, this.log);
            return await GetAvailableConnectionAdapters(architectureBuilder);
        }

        /// <summary>
        /// A public method that generate the communication holder for J1587, Iso15765 and J1939 connection based with or without a predetermine 
        /// architecture detector builder. The protocol supported by the VCI is spontaneously identified and be taken in consideration for the final
        /// protocol holder map. The architecture detector is complemented with an explicit or implicit builder.
        /// <para />The architecture detector request is set by default to identify J1587, J1939 and Iso15765 down to a parameter level only.
        /// </summary>
        /// <param name="architectureBuilder">The architecture detector builder used to identify the available protocols.</param>
        /// <returns>Returns a collection dictionary containing the protocol as the enumerator paired with the communication holder.</returns>
        public async Task<Dictionary<Protocols, ICommunicationHolder>> GetAvailableConnectionAdapters(IArchitectureDetectorAdapterBuilder architectureBuilder)
        {
            log.Trace("Entering");

            Dictionary<Protocols, ICommunicationHolder> protocolAdapterMap = new Dictionary<Protocols, ICommunicationHolder>();

            // Fixed 3 second wait before sending the architecture request on every detection run.
            await Task.Delay(TimeSpan.FromSeconds(3));
            ArchitectureDetectorResponse architectureDetectorResponse = await IdentifyArchitecture(architectureBuilder);

            // A response with no protocols counts as a failure, so callers never receive an empty
            // map from this method.
            if (architectureDetectorResponse == null || !architectureDetectorResponse.Protocols.Any())
            {
                log.Warn("Received null architecture detector response or no communication protocol");
                throw new ArchitectureDetectionException("Architecture Request returned no communication protocol");
            }

            // Identification of ISO15765.
            if (architectureDetectorResponse.Protocols.Contains(Protocols.Iso15765))
            {
                // Can id, speed and channel from detection set up the ISO15765 adapter; only this
                // protocol needs a can id.
                var architectureIso = architectureDetectorResponse.Iso15765Result;
                Iso15765CommunicationInterfaceFactory isoAdapterBuilder = new Iso15765CommunicationInterfaceFactory(
                    architectureIso.CanId,
                    architectureIso.Speed,
                    architectureIso.Channel);

                // Saving connection adapter for detailed analysis.
                var connectionAdapter =
                    isoAdapterBuilder.CreateConnectionAdapter(this.CommunicationInterfaceAdapter, this.log);

                // Set the connection task to run async.
                await Task.Run(() 
                    => connectionAdapter.GetConnectionCarrier());

                // Here the carrier is fetched before the holder is built and added; for J1587 and
                // J1939 it happens after adding, so a failure there leaves the entry already in
                // the local map, which is then discarded by the throw.
                Tea2PlusApciFactoryRequests fact = new Tea2PlusApciFactoryRequests(connectionAdapter,
                    this.pingAccessGateway, this.log,
                    new SetApciParametersService(),
                    new ApciParameterValidationService());

                // All holders share one cache instance owned by this initializer.
                CommunicationHolder map = new CommunicationHolder(Protocols.Iso15765, fact,
                    new Iso15765AdapterBuilderFactory(), this.cache, connectionAdapter);

                protocolAdapterMap.Add(Protocols.Iso15765, map);
                this.log.Trace("Iso15765 connection adapter is created successfully");
            }

            // Identification of J1587.
            if (architectureDetectorResponse.Protocols.Contains(Protocols.J1587))
            {
                // J1587 needs no speed or channel from detection, unlike the other two protocols.
                J1587CommunicationInterfaceFactory j1587AdapterBuilder = new J1587CommunicationInterfaceFactory();

                // Saving connection adapter for detailed analysis.
                var connectionAdapter =
                    j1587AdapterBuilder.CreateConnectionAdapter(this.CommunicationInterfaceAdapter, this.log);

                // The J1587 and J1939 request factories take an architecture analyzer, and only
                // the ISO15765 one takes a parameter validation service.
                Tea2ApciFactoryRequests fact = new Tea2ApciFactoryRequests(connectionAdapter, this.pingAccessGateway, this.log, new ApciArchitectureAnalyzer(), new SetApciParametersService());
                CommunicationHolder map = new CommunicationHolder(Protocols.J1587, fact, new J1587AdapterBuilderFactory(), this.cache, connectionAdapter);

                protocolAdapterMap.Add(Protocols.J1587, map);

                // Set the connection task to run async.
                await Task.Run(()
                    => connectionAdapter.GetConnectionCarrier());

                this.log.Trace("J1587 connection adapter is created successfully");
            }

            // Identification of J1939.
            if (architectureDetectorResponse.Protocols.Contains(Protocols.J1939))
            {
                var architectureJ1939 = architectureDetectorResponse.J1939Result;
                J1939CommunicationInterfaceFactory j1939AdapterBuilder = new J1939CommunicationInterfaceFactory(
                    architectureJ1939.Speed,
                    architectureJ1939.Channel);

                // Saving connection adapter for detailed analysis.
                var connectionAdapter =
                    j1939AdapterBuilder.CreateConnectionAdapter(this.CommunicationInterfaceAdapter, this.log);

                J1939FactoryRequests fact = new J1939FactoryRequests(connectionAdapter, this.pingAccessGateway, this.log, new ApciArchitectureAnalyzer());
                CommunicationHolder map = new CommunicationHolder(Protocols.J1939, fact, new J1939AdapterBuilderFactory(), this.cache, connectionAdapter);

                // Each protocol is added at most once, so the dictionary Add cannot meet a
                // duplicate key.
                protocolAdapterMap.Add(Protocols.J1939, map);

                // Set the connection task to run async.
                await Task.Run(()
                    => connectionAdapter.GetConnectionCarrier());

                this.log.Trace("J1939 connection adapter is created successfully");
            }

            // Protocols missing from the response are simply absent from the map; callers must not
            // assume all three keys.
            this.log.Trace("Leaving");
            return protocolAdapterMap;
        }

        /// <summary>
        /// This class method builds an architecture request based off a protocol request to inspect the protocol
        /// the communication interface.
        /// </summary>
        /// <param name="architectureBuilder">The architecture builder in which the specifications are autonomously given.</param>
        /// <returns>Returns a J1587 and/or ISO15765 and/or J1939 architecture holder with its necessary information filled up by the parser.</returns>
        internal async Task<ArchitectureDetectorResponse> IdentifyArchitecture(IArchitectureDetectorAdapterBuilder architectureBuilder)
        {
            // Get a list of architectures
            var metadata = new ArchitectureDetectorFilterMetadata(new List<uint>() { 0x18DA0000, 0x1F400000 }, true, true);

            // The two 29-bit identifier filters plus both flags are fixed, so every detection run
            // uses the same filters no matter which builder is passed in.
            IArchitectureDetectorAdapter gsu = architectureBuilder
                .WithFilters(metadata)
                .Build();

            ArchitectureDetectorResponse res;
            try
            {
                // The cast assumes the detector's result is an ArchitectureDetectorResponse; a
                // different result type throws here and is wrapped below like any other failure.
                res = (ArchitectureDetectorResponse)await gsu.ExecuteAsync();
            }
            catch (Exception e)
            {
                this.log.Error($"Failed to execute Architecture Request: {e}");
                // The full exception text becomes the message, so stack details appear in both the
                // message and the inner exception.
                throw new ArchitectureDetectionException(e.ToString(), e);
            }

            return res;
        }
    }
}
