/*
 * Builds the TEA2 request, update, fault, broadcast and software-download objects that the J1587
 * adapter runs over one shared connection, turning domain nodes and parameters into their library
 * forms. Each factory method asks the architecture analyzer for a factory for the stored
 * Connection, creates the request, and then adds an online data source, a vehicle or node built
 * from the domain nodes, and a filter or parameters. The update requests read the fingerprint
 * stored by SetFingerprint, so that method must run first. Most methods log, then rethrow any
 * failure after converting it with GetExceptionFromApciError.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ApciOnlineStorageClientData;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.ApciOnline;
using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
using Torronix.Apis.ProductCommunication.Adapter.Common.Parameters;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ServicesGateway;
using Torronix.ApciPlus.ApciOnlineStorage;
using Torronix.ApciPlus.ApciWrapper;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Tea2;
using Torronix.ApciPlus.Tea2.DataSource;
using Torronix.ApciPlus.Utilities;
using ApciDef = Torronix.ApciPlus.ApciWrapper.ApciDef;
using CommonConnection = Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.IConnectionAdapter;
using ISoftwareDownload = Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.ISoftwareDownload;
using NodeProperties = Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties.NodeProperties;

namespace Torronix.Apis.ProductCommunication.Adapter.J1587.Extensions
{
    /// <summary>
    /// Implements IApciFactoryRequests for J1587; the requests it returns are configured but not
    /// run here.
    /// </summary>
    internal class Tea2ApciFactoryRequests : IApciFactoryRequests
    {
        /// <summary>
        /// Kept so that CloseConnection can close the connection it came from.
        /// </summary>
        private readonly CommonConnection connectionAdapter;
        private readonly IArchitectureAnalyzer apciArchitectureAnalyzer;
        private readonly IApciConverterExtensions apciConverterExtensions;
        /// <summary>
        /// Set only by SetFingerprint and read by both update requests; until that call it is null.
        /// </summary>
        private string fingerPrint;
        /// <summary>
        /// Static, so once set it replaces the client adapter for every instance in every path that
        /// goes through GetClientAdapter.
        /// </summary>
        public static IClientAdapter TestClientAdapter;

        public Logging.ILog Log { get; }
        public ISetApciParametersService SetApciParametersService { get; }
        /// <summary>
        /// Read once from the connection carrier in the constructor; a later change of carrier is
        /// not seen unless this property is set again.
        /// </summary>
        public IConnection Connection { get; set; }


        public IPingAccessGateway Gateway { get; }

        public Tea2ApciFactoryRequests(CommonConnection connection, IPingAccessGateway pingAccessGateway, Logging.ILog log, IArchitectureAnalyzer apciArchitectureAnalyzer, ISetApciParametersService setApciParametersService)
        {
            this.connectionAdapter = connection;
            Gateway = pingAccessGateway;
            this.apciArchitectureAnalyzer = apciArchitectureAnalyzer;
            SetApciParametersService = setApciParametersService;
            Connection = connection.GetConnectionCarrier().Connection;
            Log = log;
            // Used only to convert caught exceptions, so it is built with no node list.
            apciConverterExtensions = new ApciConverterExtensions((List<Node>)null);
        }

        private IClientAdapter GetClientAdapter(List<Node> nodes)
        {
            // The product id comes from the first node, so it is null when the list is null or
            // empty.
            return TestClientAdapter ?? new ClientAdapter(Log, Gateway, null, GetProductId(nodes));
        }

        private ProductId GetProductId(List<Node> nodes)
        {
            return nodes?.FirstOrDefault()?.ProductId;
        }

        /// <summary>
        /// Builds a vehicle-wide parameter write; parameters that fail validation do not abort the
        /// request but are returned through invalidParameters, which is always a fresh list.
        /// </summary>
        public IVehicleParameterUpdate GetVehicleParameterUpdateRequest(List<Node> nodes, IParameterResults parameters, List<Parameter> parameterFilter, out List<Exception> invalidParameters)
        {
            try
            {
                Log.Trace("Entering");
                invalidParameters = new List<Exception>();
                var request = apciArchitectureAnalyzer.DetectFactory(Connection).CreateVehicleParameterUpdate();
                request.Connection = Connection;
                request.DataSources.Add(GetApciOnlineTea2DataSource(nodes));
                // Wraps whatever SetFingerprint last stored, including null if it has not been
                // called.
                request.Fingerprint = new Fingerprint(fingerPrint);
                Async.CallingContext = null;
                request.Vehicle = GetApciVehicle(nodes);
                // With null or empty results the request carries no parameters but keeps its data
                // source, vehicle and fingerprint.
                if (parameters != null && parameters.Any())
                {
                    ProcessParameters(parameters, parameterFilter, invalidParameters, request);
                }
                Log.Trace("Leaving");
                return request;
            }
            catch (Exception ex)
            {
                Log.Error($"Unable to create Vehicle parameter update request {ex}");
                // Every failure in the try block, library or not, is passed through the converter
                // before it leaves this method.
                throw apciConverterExtensions.GetExceptionFromApciError(ex);
            }
        }

        /// <summary>
        /// Filters the mapped parameters into the request: each one that the context rejects
        /// becomes a ParameterValidationException and the rest go into request.Parameters.
        /// </summary>
        private void ProcessParameters(IParameterResults parameters, List<Parameter> parameterFilter, ICollection<Exception> invalidParameters, IVehicleParameterUpdate request)
        {
            ValidationResult validationResult;

            foreach (var parameter in UpdateApciParameters(parameters, parameterFilter))
            {
                // A parameter is rejected only when IsValid returns false and the reported result
                // is also something other than Valid; a false return paired with Valid still lets
                // the parameter through.
                if (!parameters.ParameterContext.IsValid(parameter.Id.Code, parameter.PrimitiveValue, out validationResult) &&
                    validationResult != ValidationResult.Valid)
                {
                    invalidParameters.Add(new ParameterValidationException(parameter.Id.Code, $"Parameter's value is not valid: {validationResult}"));
                }
                else
                {
                    request.Parameters.Add(parameter);
                }
            }
        }

        /// <summary>
        /// Builds a vehicle-wide parameter read that always skips the parameter cache and filters
        /// on the MID nodes from the list.
        /// </summary>
        public IVehicleParameterRequest GetVehicleParameterRequest(List<Node> nodes, IParameterContext context, IParametersFilter parametersFilter)
        {
            try
            {
                Log.Trace("Entering");
                var request = apciArchitectureAnalyzer.DetectFactory(Connection).CreateVehicleParameterRequest(Connection, false) as VehicleParameterRequest;
                if (request == null)
                {
                    // The rest of the method needs the concrete TEA2 type for SetVehicle and the
                    // other settings, so any other factory result is turned into an error here.
                    throw new InvalidCastException($"Unable to cast {typeof(IVehicleParameterRequest)} to TEA2 {typeof(VehicleParameterRequest)}.");
                }
                request.Connection = Connection;
                request.UseParameterCache = false;
                request.DataSources.Add(GetApciOnlineTea2DataSource(nodes));
                var vehicle = GetApciVehicle(nodes);
                // The vehicle is set before the filter is built, and the same vehicle object is
                // passed to GetFilter.
                request.SetVehicle(vehicle);
                request.Filter = parametersFilter.GetFilter(vehicle);
                Async.CallingContext = null;
                request.ParameterContext = context;
                Log.Trace("Leaving");
                return request;
            }
            catch (Exception ex)
            {
                Log.Error($"Unable to create Vehicle parameter request {ex}");
                throw apciConverterExtensions.GetExceptionFromApciError(ex);
            }
        }

        /// <summary>
        /// Builds a read for one node, using the parameter cache, unlike the vehicle-wide read.
        /// </summary>
        public IParameterRequest GetParameterRequest(Node node, IParameterContext context, IParametersFilter filter)
        {
            try
            {
                Log.Trace("Entering");
                if (node == null)
                {
                    throw new ArgumentNullException(nameof(node));
                }
                var tea2Node = GetApciNode(node) as Tea2Node;
                if (tea2Node == null)
                {
                    // Reached when the node id is not a MidId, because GetApciNode then returns
                    // null. Like the null check above, this exception still goes through the
                    // converter in the catch block.
                    throw new ArgumentException(nameof(node));
                }
                var parameterRequest = apciArchitectureAnalyzer.DetectFactory(Connection).CreateParameterRequest(Connection, false) as ParameterRequest;
                if (parameterRequest == null)
                {
                    throw new InvalidCastException($"Unable to cast {typeof(IParameterRequest)} to TEA2 {typeof(ParameterRequest)}.");
                }
                parameterRequest.Connection = Connection;
                parameterRequest.UseParameterCache = true;

                // Builds its own ClientAdapter from the node's product id, so TestClientAdapter
                // has no effect on this request.
                var adapter = new ClientAdapter(Log, Gateway, null, node.ProductId);
                parameterRequest.DataSources.Add(new OnlineTea2DataSource(adapter));
                Async.CallingContext = null;
                parameterRequest.SetNode(tea2Node);

                // The filter API takes a vehicle, so a nameless vehicle holding only this node is
                // made for it.
                var vehicle = new Vehicle { Name = "", Nodes = { tea2Node } };
                parameterRequest.Filter = filter.GetFilter(vehicle);
                parameterRequest.ParameterContext = context;
                Log.Trace("Leaving");
                return parameterRequest;
            }
            catch (Exception ex)
            {
                Log.Error($"Unable to create parameter request {ex}");
                throw apciConverterExtensions.GetExceptionFromApciError(ex);
            }
        }

        /// <summary>
        /// Maps a domain node to a TEA2 node from its MID and the part numbers of four module
        /// types, and returns null for any node whose id is not a MidId.
        /// </summary>
        private static INode GetApciNode(Node node)
        {
            if (!(node.NodeId is MidId nodeMid))
            {
                return null;
            }
            var midInfo = new ApciDef.MidInfo
            {
                architecture = 1,
                mid = Convert.ToByte(nodeMid.Mid),
                hwPartNumber = GetModulePartNumber(node, ModuleType.Core),
                swPartNumber = GetModulePartNumber(node, ModuleType.Software),
                ds1PartNumber = GetModulePartNumber(node, ModuleType.ModuleDataSet),
                ds2PartNumber = GetModulePartNumber(node, ModuleType.ConfigurationDataSet)
            };
            return new Tea2Node(midInfo);
        }

        private static string GetModulePartNumber(Node node, ModuleType moduleType)
        {
            // When a node has no module of the given type, an empty string is used, so the MidInfo
            // never holds null part numbers.
            return node.GetModulesByType(moduleType).FirstOrDefault()?.PartNumber ?? "";
        }

        /// <summary>
        /// Builds a per-node parameter write: for each TEA2 node it maps that node's domain
        /// parameters onto the matching Tea2Parameter results and adds them under the node.
        /// </summary>
        public IParameterUpdate GetParameterUpdateRequest(Dictionary<Node, List<Parameter>> parameters, List<IParameter> parameterResult, List<Node> updatedNodes)
        {
            try
            {
                Log.Trace("Entering");
                var request = apciArchitectureAnalyzer.DetectFactory(Connection).CreateParameterUpdate();
                request.Connection = Connection;
                // Only updatedNodes decides the product id of the data source; the dictionary keys
                // are not used for it.
                request.DataSources.Add(GetApciOnlineTea2DataSource(updatedNodes));
                request.Fingerprint = new Fingerprint(fingerPrint);
                Async.CallingContext = null;

                if (parameters != null && parameters.Any())
                {
                    foreach (var node in parameters)
                    {
                        // Nodes not flagged as TEA2 are skipped without a warning.
                        if (!node.Key.IsTea2Node)
                        {
                            continue;
                        }
                        var tea2Params = new List<Tea2Parameter>();
                        // A TEA2 node with an empty parameter list still gets an AddParameterRange
                        // call, with an empty list.
                        if (node.Value.Any())
                        {
                            tea2Params.AddRange(SetApciParametersService.SetParametersValue(node.Value, parameterResult.OfType<Tea2Parameter>()).OfType<Tea2Parameter>());
                        }

                        // A TEA2-flagged node whose id is not a MidId cannot be turned into a
                        // Tea2Node, so it is only logged and its parameters are dropped.
                        if (GetApciNode(node.Key) is Tea2Node tea2Node)
                        {
                            request.AddParameterRange(tea2Node, tea2Params);
                        }
                        else
                        {
                            Log.Warn("Unable to create apci node from domain node");
                        }
                    }
                }

                Log.Trace("Leaving");
                return request;
            }
            catch (Exception ex)
            {
                Log.Error($"Unable to create parameter update request {ex}");
                throw apciConverterExtensions.GetExceptionFromApciError(ex);
            }
        }

        /// <summary>
        /// Each call creates a new online data source and also sets it as the global
        /// Apci.Tea2EncryptedLoginCalculator, so the data source from the latest request built
        /// replaces the one from any earlier request.
        /// </summary>
        private OnlineTea2DataSource GetApciOnlineTea2DataSource(List<Node> nodes)
        {
            var dataSource = new OnlineTea2DataSource(GetClientAdapter(nodes));
            Apci.Tea2EncryptedLoginCalculator = dataSource;
            return dataSource;
        }

        /// <summary>
        /// Makes a nameless vehicle holding one TEA2 node for each domain node that has a MID id;
        /// other nodes are left out, so all non-MID input gives an empty vehicle.
        /// </summary>
        private Vehicle GetApciVehicle(IEnumerable<Node> nodes)
        {
            var result = new Vehicle { Name = "" };
            foreach (var node in GetTea2Nodes(nodes))
            {
                if (node != null)
                {
                    result.Nodes.Add(node);
                }
            }
            return result;
        }

        private List<INode> GetTea2Nodes(IEnumerable<Node> nodes)
        {
            // Throws if nodes is null, because Select is called on it directly.
            return nodes.Select(GetApciNode).Where(n => n != null).ToList();
        }

        /// <summary>
        /// Builds a node discovery request; a data source is added only when part numbers or all
        /// properties are asked for, because only those need the online service.
        /// </summary>
        public INodeRequest GetNodeRequest(NodePropertyMetadata propertyMetadata, IEnumerable<NodeId> filters)
        {
            try
            {
                Log.Trace("Entering");
                Connection.ArgumentNullExceptionOnNull(nameof(Connection));
                var request = apciArchitectureAnalyzer.DetectFactory(Connection).CreateNodeRequest(Connection);
                // Null metadata gives null Properties and no data source.
                request.Properties = propertyMetadata != null ? propertyMetadata.ToTea2NodeRequestProperties() : null;
                if (propertyMetadata != null && (propertyMetadata.Properties == NodeProperties.Partnumber || propertyMetadata.Properties == NodeProperties.All))
                {
                    // No nodes are known at this point, so the data source's client adapter gets a
                    // null product id.
                    request.DataSources.Add(GetApciOnlineTea2DataSource(null));
                }

                Async.CallingContext = null;
                Log.Trace("Leaving");
                return request;
            }
            catch (Exception ex)
            {
                Log.Error($"Unable to create node request {ex}");
                throw apciConverterExtensions.GetExceptionFromApciError(ex);
            }
        }

        /// <summary>
        /// Builds a fault clearing request for the given nodes; each node maps to one entry in the
        /// list passed to SetNodes.
        /// </summary>
        public IFaultClearing GetFaultClearingRequest(List<Node> nodes)
        {
            try
            {
                Log.Trace("Entering");
                var request = apciArchitectureAnalyzer.DetectFactory(Connection).CreateFaultClearing(Connection);
                request.SetNodes(nodes.Select(n => GetApciNode(n)).ToList());
                Log.Trace("Leaving");
                return request;
            }
            catch (Exception ex)
            {
                Log.Error($"Unable to create Vehicle fault clearance request {ex}");
                throw apciConverterExtensions.GetExceptionFromApciError(ex);
            }
        }

        /// <summary>
        /// Gives a plain online data source whose client adapter has a null product id.
        /// </summary>
        public IDataSource CreateOnlineDataSource()
        {
            return new OnlineDataSource(GetClientAdapter(null));
        }

        public void CloseConnection()
        {
            connectionAdapter.CloseConnection();
        }

        /// <summary>
        /// Builds the fingerprint from the partner id, stores it for later update requests, and
        /// returns it.
        /// </summary>
        public string SetFingerprint(string partnerId)
        {
            try
            {
                var fingerprintSection = new FingerPrint(partnerId);
                fingerPrint = fingerprintSection.Fingerprint;
                return fingerPrint;
            }
            catch (Exception ex)
            {
                Log.Error($"Unable to create Fingerprint {ex}");
                // Unlike the other methods, a failure here is rethrown as InvalidDataException and
                // not passed through the APCI converter.
                throw new InvalidDataException("Unable to create Fingerprint ", ex);
            }
        }

        /// <summary>
        /// Builds a J1587 software download that uses this factory to patch parameters. When
        /// transferable parameters are given, their values are mapped onto the TEA2 entries of
        /// apciTransferableParameters and patched in before the download is returned.
        /// </summary>
        public ISoftwareDownload CreateSoftwareDownload(Node node, string fingerPrintParam, IDictionary<string, Stream> streamReferences, IDataSource dataSource, IEnumerable<Parameter> transferableParameters, IEnumerable<IParameter> apciTransferableParameters, bool shouldOverrideToLowSpeedProgramming)
        {
            var parameterPatcher = new J1587ParameterPatcher(this);

            var softwareDownload = new J1587SoftwareDownload(Connection, fingerPrintParam, streamReferences, parameterPatcher, shouldOverrideToLowSpeedProgramming);
            // transferableParameters is enumerated once, here; an empty sequence skips the patch
            // step and apciTransferableParameters is then never read.
            var parameters = transferableParameters.ToList();
            if (parameters.Any())
            {
                var apciParameters = new List<IParameter>();
                apciParameters.AddRange(SetApciParametersService.SetParametersValue(parameters, apciTransferableParameters.OfType<Tea2Parameter>()));
                softwareDownload.PatchTransferableParameters(apciParameters);
            }
            return softwareDownload;
        }

        /// <summary>
        /// Maps the filter onto the read results, then adds the node-level values carried by any
        /// ParameterValueConflictException found among the result errors. For example, if one code
        /// conflicts between two nodes, both node values are mapped and appended after the first
        /// mapping, so the same code can appear three times in the returned list.
        /// </summary>
        private List<IParameter> UpdateApciParameters(IParameterResults apciParametersResults, List<Parameter> parameterFilter)
        {
            var parsedApciParameters = new List<IParameter>();
            parsedApciParameters.AddRange(SetApciParametersService.SetParametersValue(parameterFilter, apciParametersResults.ToList()));
            if (apciParametersResults.Errors != null)
            {
                // Only errors with an inner exception are looked at, and the conflict exception
                // must be that inner exception, not the error itself.
                var valueConflicts = apciParametersResults.Errors.Where(error => error.InnerException != null)
                    .Select(error => error.InnerException).OfType<ApciPlus.Error.ParameterValueConflictException>().ToList();
                if (valueConflicts.Any())
                {
                    foreach (var apciParameter in valueConflicts.SelectMany(x => x.NodeParameters.Values))
                    {
                        // Each conflicting value is mapped alone, in a one-item list, so every
                        // node's value gets its own entry.
                        parsedApciParameters.AddRange(SetApciParametersService.SetParametersValue(parameterFilter, new List<IParameter> { apciParameter }));
                    }
                }
            }

            return parsedApciParameters;
        }

        /// <summary>
        /// Builds a fault read for the vehicle made from the given nodes; it uses a plain
        /// OnlineDataSource rather than the TEA2 one, so it does not set the global login
        /// calculator.
        /// </summary>
        public IVehicleFaultRequest GetVehicleFaultRequest(List<Node> nodes)
        {
            try
            {
                Log.Trace("Entering");
                var request = apciArchitectureAnalyzer.DetectFactory(Connection).CreateVehicleFaultRequest();
                request.Connection = Connection;
                request.DataSources.Add(new OnlineDataSource(GetClientAdapter(nodes)));
                request.SetVehicle(GetApciVehicle(nodes));
                Async.CallingContext = null;
                Log.Trace("Leaving");
                return request;
            }
            catch (Exception ex)
            {
                Log.Error($"Unable to create Vehicle fault request {ex}");
                throw apciConverterExtensions.GetExceptionFromApciError(ex);
            }
        }

        public IVehicleFaultClearing GetVehicleFaultClearingRequest()
        {
            try
            {
                Log.Trace("Entering");
                // Takes no nodes; the request is built from the connection alone.
                var request = apciArchitectureAnalyzer.DetectFactory(Connection).CreateVehicleFaultClearing(Connection);
                Log.Trace("Leaving");
                return request;
            }
            catch (Exception ex)
            {
                Log.Error($"Unable to create Vehicle fault clearing request {ex}");
                throw apciConverterExtensions.GetExceptionFromApciError(ex);
            }
        }

        /// <summary>
        /// Builds one broadcast control that enables or disables broadcasting for all given nodes
        /// at once.
        /// </summary>
        public IBroadcastControl GetBroadcastControl(List<Node> nodes, bool enabled)
        {
            try
            {
                Log.Trace("Entering");
                var tea2Nodes = new List<Tea2Node>();
                foreach (var myNode in nodes)
                {
                    // Uses the raw NodeId.Id rather than a MidId, so any id that converts to a
                    // byte is accepted, and a value outside 0 to 255 fails here.
                    var tea2Node = new Tea2Node(Convert.ToByte(myNode.NodeId.Id));
                    tea2Nodes.Add(tea2Node);
                }
                var broadcastControl = new BroadcastControl(Connection, tea2Nodes) { EnableBroadcast = enabled };
                Log.Trace("Leaving");
                return broadcastControl;
            }
            catch (Exception ex)
            {
                Log.Error($"Could not create apci broadcast control: {ex}");
                throw apciConverterExtensions.GetExceptionFromApciError(ex);
            }
        }

        public ISetEcuNormalMode SetEcuInNormalModeRequest(Node node)
        {
            try
            {
                Log.Trace("Entering");
                // The node id must convert to a byte; this request does not use the module part
                // numbers that GetApciNode reads.
                var tea2Node = new Tea2Node(Convert.ToByte(node.NodeId.Id));
                var request = new SetEcuNormalMode(Connection, tea2Node);

                Log.Trace("Leaving");
                return request;
            }
            catch (Exception ex)
            {
                Log.Error($"Could not create apci SetECUInNormalMode: {ex}");
                throw apciConverterExtensions.GetExceptionFromApciError(ex);
            }
        }

        public ITrafficRequest GetTrafficRequest(int duration)
        {
            try
            {
                Log.Trace("Entering");
                // The duration goes to DurationMs unchanged, so the caller gives it in
                // milliseconds.
                var request = new TrafficRequest(Connection)
                {
                    DurationMs = duration
                };
                Log.Trace("Leaving");
                return request;
            }
            catch (Exception ex)
            {
                Log.Error($"Could not create Apci Traffic Request: {ex}");
                throw apciConverterExtensions.GetExceptionFromApciError(ex);
            }
        }

        /// <summary>
        /// Routines have no J1587 adapter, so this always throws NotImplementedException.
        /// </summary>
        public IOnVehicleTestRequest GetRoutineRequest(string routineCode, Node node)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Routines have no J1587 adapter, so this always throws NotImplementedException.
        /// </summary>
        public IOnVehicleTestRun GetRoutineRun(Node node)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Parameter monitoring has no J1587 adapter, so this always throws
        /// NotImplementedException.
        /// </summary>
        public IParameterMonitoring GetParameterMonitoring(Node node, uint interval, List<IParameter> parameters)
        {
            throw new NotImplementedException();
        }
    }
}
