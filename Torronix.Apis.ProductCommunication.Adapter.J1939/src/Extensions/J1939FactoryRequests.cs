/*
 * Builds J1939 request objects behind the APCI factory interface: only node requests and vehicle
 * fault requests are built, and every other request-creating method throws NotSupportedException.
 * The constructor reads the connection from the connection adapter's carrier once. Each request
 * built afterwards gets its own new J1939Engine on that connection. All of them share
 * J1939AcknowledgeCache.Instance, a process-wide concurrent dictionary of acknowledges keyed by
 * IJ1939AcknowledgeCacheKey. Node requests have their property metadata and filters translated by
 * AutoMapper, and Specification requests also get an online data source built on the ping access
 * gateway.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
using Torronix.Apis.ProductCommunication.Adapter.Common.Parameters;
using Torronix.Apis.ProductCommunication.Adapter.J1939.Commands;
using Torronix.Apis.ProductCommunication.Adapter.J1939.Config;
using Torronix.Apis.ProductCommunication.Adapter.J1939.Engine;
using Torronix.Apis.ProductCommunication.Adapter.J1939.Models;
using Torronix.Apis.ProductCommunication.Adapter.J1939.OnlineStorageClientData;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ServicesGateway;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.NodeRequest;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;
using ISoftwareDownload = Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.ISoftwareDownload;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Extensions
{
    /// <summary>
    /// Implementation of IApciFactoryRequests using the J1939 protocol to gather vehicle information.
    /// </summary>
    internal class J1939FactoryRequests : IApciFactoryRequests
    {
        /// <summary>
        /// Kept for CloseConnection; the connection itself is read from it only once, in the
        /// constructor.
        /// </summary>
        private readonly IConnectionAdapter connectionAdapter;
        private readonly IArchitectureAnalyzer apciArchitectureAnalyzer;
        /// <summary>
        /// Required by GetNodeRequest, which calls Map on it without a null check, so callers of
        /// the second constructor must pass a mapper even though the parameter defaults to null.
        /// </summary>
        private readonly IMapper mapper;

        /// <inheritdoc/>
        public ILog Log { get; }

        /// <inheritdoc/>
        public ISetApciParametersService SetApciParametersService { get; }

        /// <inheritdoc/>
        public IConnection Connection { get; set; }

        /// <inheritdoc/>
        public IPingAccessGateway Gateway { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="J1939FactoryRequests"/> class.
        /// </summary>
        /// <param name="connectionAdapter">The connectionAdapter</param>
        /// <param name="pingAccessGateway">An <see cref="IPingAccessGateway"/>.</param>
        /// <param name="log">The logger</param>
        /// <param name="apciArchitectureAnalyzer">The architecture analyzer</param>
        public J1939FactoryRequests(
            IConnectionAdapter connectionAdapter, 
            IPingAccessGateway pingAccessGateway,
            ILog log, 
            IArchitectureAnalyzer apciArchitectureAnalyzer) :
                this(connectionAdapter, pingAccessGateway, log, apciArchitectureAnalyzer, AutoMapperConfiguration.Mapper)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="J1939FactoryRequests"/> class.
        /// </summary>
        /// <param name="connectionAdapter">The connectionAdapter</param>
        /// <param name="pingAccessGateway">An <see cref="IPingAccessGateway"/>.</param>
        /// <param name="log">The logger</param>
        /// <param name="apciArchitectureAnalyzer">The architecture analyzer</param>
        /// <param name="mapper">A <see cref="IMapper"/>.</param>
        public J1939FactoryRequests(
            IConnectionAdapter connectionAdapter,
            IPingAccessGateway pingAccessGateway,
            ILog log, 
            IArchitectureAnalyzer apciArchitectureAnalyzer,
            IMapper mapper = null)
        {
            this.connectionAdapter = connectionAdapter;
            this.Gateway = pingAccessGateway;
            this.apciArchitectureAnalyzer = apciArchitectureAnalyzer;
            this.mapper = mapper;
            // The connection is captured here, so later changes on the adapter's carrier are not
            // seen unless the Connection property is set again.
            this.Connection = connectionAdapter.GetConnectionCarrier().Connection;
            this.Log = log;
        }

        /// <inheritdoc/>
        public INodeRequest GetNodeRequest(NodePropertyMetadata propertyMetadata, IEnumerable<NodeId> filters)
        {
            try
            {
                this.Log.Trace();
                // A fresh engine per request keeps engine state separate between requests, while
                // the acknowledge cache passed next is the single shared instance.
                var engineInstance = new J1939Engine(this.Log, this.Connection);
                var j1939NodeRequest = new J1939NodeRequest(
                    this.Log,
                    this.Connection,
                    engineInstance,
                    J1939AcknowledgeCache.Instance)
                {
                    Properties = this.mapper.Map<J1939NodeRequestProperties>(propertyMetadata)
                };

                // OfType drops every id that is not a J1939Id, and a null filters argument gives
                // null. For example, two J1939Id values and one other NodeId give a two-item list.
                var j1939Filters = filters?.OfType<J1939Id>().ToList();
                // With no J1939 ids left, Filter is not assigned at all, rather than being mapped
                // from an empty list.
                if (j1939Filters != null && j1939Filters.Any())
                {
                    j1939NodeRequest.Filter = this.mapper.Map<INodeRequestFilter>(j1939Filters);
                }

                // Only Specification requests need the online source; a null propertyMetadata
                // skips this step.
                if (propertyMetadata != null && propertyMetadata.Properties == NodeProperties.Specification)
                {
                    // Each call builds a new client adapter through GetJ1939ClientAdapter, so data
                    // sources never share one.
                    var j1939OnlineDataSource = new J1939OnlineDataSource(this.Log, this.GetJ1939ClientAdapter());
                    j1939NodeRequest.DataSources.Add(j1939OnlineDataSource);
                }

                return j1939NodeRequest;
            }
            catch (Exception exception)
            {
                // The full exception, including its stack trace, goes into the log before it is
                // rethrown.
                this.Log.Error($"Unable to create node request {exception}");
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
            finally
            {
                // Runs on success and on failure, so every entry trace is paired with a Leaving
                // trace.
                this.Log.Trace("Leaving");
            }
        }

        /// <inheritdoc/>
        public IVehicleFaultRequest GetVehicleFaultRequest(List<Node> nodes)
        {
            try
            {
                this.Log.Trace();
                // As with node requests, each fault request gets its own engine on the captured
                // connection.
                var engineInstance = new J1939Engine(this.Log, this.Connection);
                // The nodes list is not passed on; the fault request is built only from the log,
                // the connection, the engine and the shared acknowledge cache.
                var j1939FaultRequest = new J1939FaultRequest(
                    this.Log,
                    this.Connection,
                    engineInstance,
                    J1939AcknowledgeCache.Instance);

                return j1939FaultRequest;
            }
            catch (Exception exception)
            {
                this.Log.Error($"Unable to create node request {exception}");
                // Same log-and-rethrow pattern as GetNodeRequest, with the trace in finally
                // marking the exit.
                throw;
            }
            finally
            {
                this.Log.Trace("Leaving");
            }
        }

        /// <inheritdoc/>
        public IVehicleParameterUpdate GetVehicleParameterUpdateRequest(
            List<Node> nodes,
            IParameterResults parameters,
            List<Domain.Parameters.Parameter> parameterFilter,
            out List<Exception> invalidParameters)
        {
            // Parameter writes to a vehicle are not built by this factory; callers get
            // NotSupportedException rather than a request object.
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public IVehicleParameterRequest GetVehicleParameterRequest(List<Node> nodes, IParameterContext context, IParametersFilter filter)
        {
            // Vehicle-wide parameter reads are not supported here either.
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public IParameterRequest GetParameterRequest(Node node, IParameterContext context, IParametersFilter filter)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public IParameterUpdate GetParameterUpdateRequest(
            Dictionary<Node, List<Domain.Parameters.Parameter>> parameters,
            List<IParameter> parameterResult,
            List<Node> updatedNodes)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public IFaultClearing GetFaultClearingRequest(List<Node> nodes)
        {
            // Fault clearing, whether per node or, below, vehicle-wide, is not offered; only fault
            // reading is.
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public IVehicleFaultClearing GetVehicleFaultClearingRequest()
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public IBroadcastControl GetBroadcastControl(List<Node> nodes, bool enabled)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public ISetEcuNormalMode SetEcuInNormalModeRequest(Node node)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public ITrafficRequest GetTrafficRequest(int duration)
        {
            // Traffic capture is not built here, so the duration argument is never read.
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public IDataSource CreateOnlineDataSource()
        {
            // Online data is only reachable as part of a Specification node request, through
            // GetNodeRequest, not as a standalone source.
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public IOnVehicleTestRequest GetRoutineRequest(string routineCode, Node node)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public IOnVehicleTestRun GetRoutineRun(Node node)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public void CloseConnection()
        {
            // Closing is delegated to the adapter; the Connection property still holds the
            // reference taken at construction.
            this.connectionAdapter.CloseConnection();
        }

        /// <inheritdoc/>
        public string SetFingerprint(string partnerId)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public ISoftwareDownload CreateSoftwareDownload(Node node, string fingerPrint, IDictionary<string, System.IO.Stream> streamReferences, IDataSource dataSource, IEnumerable<Domain.Parameters.Parameter> transferableParameters, IEnumerable<IParameter> apciTransferableParameters, bool shouldOverrideToLowSpeedProgramming = false)
        {
            // Software download is not supported, so none of the streams or parameters passed in
            // are touched.
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public IParameterMonitoring GetParameterMonitoring(Node node, uint interval, List<IParameter> parameters)
        {
            // Parameter monitoring is not supported, so the interval and parameter list are
            // ignored.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Used only for Specification node requests, to give the online data source access to the
        /// ping access gateway.
        /// </summary>
        private IJ1939ClientAdapter GetJ1939ClientAdapter()
        {
            // A new adapter is created per call from the log and gateway supplied at construction.
            return new J1939ClientAdapter(this.Log, this.Gateway);
        }
    }
}
