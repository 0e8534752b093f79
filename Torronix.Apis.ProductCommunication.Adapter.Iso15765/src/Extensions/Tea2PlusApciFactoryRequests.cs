/*
 * Builds request objects for an APCI-style diagnostic library over one shared connection, covering
 * parameter reads and writes, monitoring, node queries, fault reading and clearing, routines and
 * software download. Each public builder asks ArchitectureAnalyzer.DetectFactory for the factory
 * matching the connection, attaches the connection, usually an online data source scoped to the
 * first node's product id and the stored fingerprint, and returns the request without running it.
 * Domain nodes are turned into Tea2PlusNode objects by ConvertToApciNode, and nodes it cannot
 * convert are dropped or rejected. Failures are logged and rethrown through the converter
 * extensions. SetFingerprint fills the fingerprint field that the builders read, so it is meant to
 * be called before them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.OnVehicleTestRequest;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.ApciOnlineStorage;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Tea2Plus;
using Torronix.ApciPlus.Tea2Plus.Commands;
using Torronix.ApciPlus.Tea2Plus.Commands.OnVehicleTestRequest;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tools;
using Torronix.ApciPlus.Utilities;
using Torronix.Apis.Cache;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Parameters;
using Torronix.Apis.ProductCommunication.Adapter.Common.ApciOnline;
using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ServicesGateway;
using NodeName = Torronix.ApciPlus.Tea2Plus.Entities.NodeName;
using ModuleType = Torronix.Apis.Domain.Products.ModuleType;

namespace Torronix.Apis.ProductCommunication.Adapter.Iso15765.Extensions
{
    /// <summary>
    /// Stateful factory: one instance holds a single connection and fingerprint, and every request
    /// it builds shares both.
    /// </summary>
    internal class Tea2PlusApciFactoryRequests : IApciFactoryRequests
    {
        /// <summary>
        /// Library-level connection used by every builder; it may be null if the adapter's carrier
        /// did not hold a Connection.
        /// </summary>
        private Connection apciPlusConnection;

        private readonly IConnectionAdapter connectionAdapter;
        private readonly IApciParameterValidationService apciParameterValidationService;
        private readonly IApciConverterExtensions apciConverterExtensions;
        /// <summary>
        /// Stays null until SetFingerprint runs; builders wrap whatever value it holds at call time
        /// in a new Fingerprint.
        /// </summary>
        private string fingerPrint;

        public ILog Log { get; }

        public ISetApciParametersService SetApciParametersService { get; }

        public IConnection Connection
        {
            get => apciPlusConnection;
            // Unlike the constructor's "as" cast, this hard cast throws InvalidCastException when
            // given any IConnection that is not a Connection.
            set => apciPlusConnection = (Connection)value;
        }

        public IPingAccessGateway Gateway { get; }

        public Tea2PlusApciFactoryRequests(IConnectionAdapter connection, IPingAccessGateway pingAccessGateway,
            ILog log, ISetApciParametersService setApciParametersService,
            IApciParameterValidationService apciParameterValidationService)
        {
            Gateway = pingAccessGateway;
            connectionAdapter = connection;
            SetApciParametersService = setApciParametersService;
            this.apciParameterValidationService = apciParameterValidationService;
            // The "as" cast leaves the field null instead of throwing when the carrier holds
            // another connection type.
            apciPlusConnection = connection.GetConnectionCarrier().Connection as Connection;
            apciConverterExtensions = new ApciConverterExtensions(null);
            Log = log;
        }

        /// <summary>
        /// Passing null nodes gives a client adapter with a null product id, so this source is not
        /// tied to any product.
        /// </summary>
        public IDataSource CreateOnlineDataSource()
        {
            return new ApciOnlineStorageClientData.OnlineDataSource(GetClientAdapter(null));
        }

        /// <summary>
        /// invalidParameters collects a ParameterValidationException for each updated parameter
        /// that fails validation; those parameters are left out of the request.
        /// </summary>
        public IVehicleParameterUpdate GetVehicleParameterUpdateRequest(List<Node> nodes,
            IParameterResults parameters, List<Parameter> parameterFilter, out List<Exception> invalidParameters)
        {
            try
            {
                Log.Trace();
                invalidParameters = new List<Exception>();
                // The cast assumes the detected factory is the Tea2Plus one; any other factory
                // makes it throw, and the catch below converts the error.
                var request =
                    (Tea2PlusVehicleParameterUpdate)
                    ArchitectureAnalyzer.DetectFactory(apciPlusConnection).CreateVehicleParameterUpdate();
                request.Connection = apciPlusConnection;
                // The data source's product id comes from the first node in the list, or is null
                // when the list is null or empty.
                request.DataSources.Add(new ApciOnlineStorageClientData.OnlineDataSource(GetClientAdapter(nodes)));
                request.Fingerprint = new Fingerprint(fingerPrint);
                Async.CallingContext = null;
                request.Vehicle = GetApciVehicle(nodes);
                // With null parameters the request carries only the vehicle, no parameters are
                // added, and UseEcuKeyOffOnReset keeps its default.
                if (parameters != null)
                {
                    // Values from the filter are applied first and validation runs on the result,
                    // so the checks see the values that will be written.
                    var (value, collection) = UpdateParameters(parameters, parameterFilter);
                    invalidParameters.AddRange(collection);
                    request.Parameters.AddRange(value);
                    request.UseEcuKeyOffOnReset = true;
                }

                Log.Trace();

                return request;
            }
            catch (Exception ex)
            {
                Log.Error($"Unable to create Vehicle parameter update request {ex}");
                // Every builder ends in this pattern: the raw exception is logged in full, then
                // replaced by whatever GetExceptionFromApciError maps it to.
                throw apciConverterExtensions.GetExceptionFromApciError(ex);
            }
        }

        /// <summary>
        /// Two-stage pipeline: UpdateApciParameters merges the requested values in, then
        /// ValidateUpdatedParameters splits the result into accepted and rejected parameters.
        /// </summary>
        private (List<IParameter>, List<Exception>) UpdateParameters(IParameterResults parameters, List<Parameter> parameterFilter)
        {

            var updatedApciParameters = UpdateApciParameters(parameters, parameterFilter);
            return ValidateUpdatedParameters(parameters, updatedApciParameters);
        }

        /// <summary>
        /// Order of updatedParams is kept in both outputs. For example, three parameters where the
        /// second fails give two valid entries and one exception carrying the second's code.
        /// </summary>
        private (List<IParameter>, List<Exception>) ValidateUpdatedParameters(IParameterResults parameters, List<IParameter> updatedParams)
        {
            var invalidParameters = new List<Exception>();
            var validParameters = new List<IParameter>();
            foreach (var toTransfer in updatedParams)
            {
                string message;
                // Validation is judged against the context of the original results, keyed by each
                // parameter's code.
                if (!apciParameterValidationService.IsValid(toTransfer.Value, parameters.ParameterContext, toTransfer.Id.Code, out var validationResult))
                {
                    message = $"Parameter's value is not valid: {validationResult}";
                    invalidParameters.Add(new ParameterValidationException(toTransfer.Id.Code, message));
                }
                else
                {
                    validParameters.Add(toTransfer);
                }
            }
            
            return (validParameters, invalidParameters);
        }

        /// <summary>
        /// Only nodes that also appear in updatedNodes, matched by NodeId, end up in the request;
        /// the other keys of parameters are silently skipped.
        /// </summary>
        public IParameterUpdate GetParameterUpdateRequest(Dictionary<Node, List<Parameter>> parameters,
            List<IParameter> parameterResult, List<Node> updatedNodes)
        {
            try
            {
                Log.Trace();

                var request =
                    (Tea2PlusParameterUpdate)
                    ArchitectureAnalyzer.DetectFactory(apciPlusConnection).CreateParameterUpdate();
                request.Connection = apciPlusConnection;
                // The product id is taken from whichever key the dictionary enumerates first.
                request.DataSources.Add(new ApciOnlineStorageClientData.OnlineDataSource(
                    GetClientAdapter(new List<Node>(parameters.Keys))));
                request.Fingerprint = new Fingerprint(fingerPrint);
                Async.CallingContext = null;

                var apciParameters = GetTea2PlusNodesWithParameters(parameters, parameterResult, updatedNodes);
                foreach (var kvp in apciParameters)
                {
                    // Cast is lazy LINQ, so a parameter of another type fails only when
                    // AddParameterRange enumerates it. The key cast holds because
                    // GetTea2PlusNodesWithParameters only creates Tea2PlusNode keys.
                    request.AddParameterRange((Tea2PlusNode)kvp.Key, kvp.Value.Cast<Tea2PlusParameter>());
                }

                request.UseEcuKeyOffOnReset = true;

                Log.Trace();

                return request;
            }
            catch (Exception ex)
            {
                Log.Error($"Unable to create Vehicle parameter update request {ex}");
                throw apciConverterExtensions.GetExceptionFromApciError(ex);
            }
        }

        /// <summary>
        /// The third constructor argument is always null here; only the log, gateway and product id
        /// vary.
        /// </summary>
        private IClientAdapter GetClientAdapter(List<Node> nodes)
        {
            return new ClientAdapter(Log, Gateway, null, GetProductId(nodes));
        }

        /// <summary>
        /// Null-conditional chain: a null list, an empty list or a first node without a product id
        /// all yield null.
        /// </summary>
        private ProductId GetProductId(List<Node> nodes)
        {
            return nodes?.FirstOrDefault()?.ProductId;
        }

        public IVehicleParameterRequest GetVehicleParameterRequest(List<Node> nodes, IParameterContext context,
            IParametersFilter filter)
        {
            try
            {
                Log.Trace();

                var request =
                    (Tea2PlusVehicleParameterRequest)
                    ArchitectureAnalyzer.DetectFactory(apciPlusConnection).CreateVehicleParameterRequest(apciPlusConnection, false);
                request.Connection = apciPlusConnection;
                // Nodes that fail conversion are absent from both the vehicle and the filter,
                // though they still count for the data source's product id.
                request.DataSources.Add(new ApciOnlineStorageClientData.OnlineDataSource(GetClientAdapter(nodes)));
                request.Fingerprint = new Fingerprint(fingerPrint);
                Async.CallingContext = null;

                var vehicle = GetApciVehicle(nodes);
                request.SetVehicle(vehicle);
                // The filter is built from the converted vehicle, so it can only refer to nodes
                // that passed conversion.
                request.Filter = filter.GetFilter(vehicle);
                request.ParameterContext = context;

                Log.Trace();

                return request;
            }
            catch (Exception ex)
            {
                Log.Error($"Unable to create Vehicle parameter request {ex}");
                throw apciConverterExtensions.GetExceptionFromApciError(ex);
            }
        }

        public IParameterRequest GetParameterRequest(Node node, IParameterContext context,
            IParametersFilter filter)
        {
            try
            {
                Log.Trace();

                var request =
                    (Tea2PlusParameterRequest)
                    ArchitectureAnalyzer.DetectFactory(apciPlusConnection).CreateParameterRequest(apciPlusConnection, false);
                request.Connection = apciPlusConnection;
                request.DataSources.Add(new ApciOnlineStorageClientData.OnlineDataSource(GetClientAdapter(new List<Node> { node })));
                request.Fingerprint = new Fingerprint(fingerPrint);
                Async.CallingContext = null;

                // Wrapping the single node in a list reuses the shared conversion, which returns
                // an empty list when the node cannot be converted.
                var tea2Nodes = GetTea2PlusNodes(new List<Node> { node });
                //No point in using the Vehicle Funciton of ParameterRequest as we have to create the vehicle anyway
                //and one node is included in the one being addressed, so it restricts the whole thing to only accept
                //that node. Thus we use the function in the lower level that only uses one node.

                if (!tea2Nodes.OfType<INodeEx>().Any())
                {
                    throw new InvalidOperationException("Incomplete Tea2Plus node data in ParameterRequest");
                }

                // Reached only when the check above found an INodeEx, so First is not called on an
                // empty list here.
                request.SetNode((INodeEx)tea2Nodes.First());

                // A throwaway vehicle holding just this node exists solely so the filter can be
                // built from it.
                Vehicle vehicle = new Vehicle
                {
                    Name = "",
                    Nodes = { tea2Nodes.First() }
                };

                request.Filter = filter.GetFilter(vehicle);
                request.ParameterContext = context;

                Log.Trace();

                return request;
            }
            catch (Exception ex)
            {
                Log.Error($"Unable to create parameter request {ex}");
                throw apciConverterExtensions.GetExceptionFromApciError(ex);
            }
        }

        /// <summary>
        /// The parameters list is attached as given, without merging or validation, unlike the
        /// update builders.
        /// </summary>
        public IParameterMonitoring GetParameterMonitoring(Node node, uint interval, List<IParameter> parameters)
        {
            try
            {
                Log.Trace();

                var request = (Tea2PlusParameterMonitoring)ArchitectureAnalyzer.DetectFactory(apciPlusConnection)
                    .CreateParameterMonitoring();
                request.Connection = apciPlusConnection;
                request.AlwaysReportProgress = true;
                request.ReportCompleteHistoryOnCompletion = false;
                // Here the online source is assigned as SecuritySource instead of being added to
                // DataSources.
                request.SecuritySource = new ApciOnlineStorageClientData.OnlineDataSource(GetClientAdapter(new List<Node>(){node}));

                request.MonitoringInterval = interval;
                request.ReportCompleteHistoryOnCompletion = true;
                request.Fingerprint = new Fingerprint(fingerPrint);
                Async.CallingContext = null;

                var apciNode = ConvertToApciNode(node);
                // The throw-expression turns a node that cannot be converted into an
                // InvalidOperationException, which the catch then converts like any other failure.
                request.Node = apciNode ?? throw new InvalidOperationException("Incomplete Tea2Plus node data in Parameter Monitoring Request");
                request.Parameters = parameters;

                Log.Trace();

                return request;
            }
            catch (Exception ex)
            {
                Log.Error($"Unable to create parameter monitorin request {ex}");
                throw apciConverterExtensions.GetExceptionFromApciError(ex);
            }
        }

        /// <summary>
        /// Filters and property metadata are optional; the request can be left without a filter and
        /// without properties.
        /// </summary>
        public INodeRequest GetNodeRequest(NodePropertyMetadata propertyMetadata, IEnumerable<NodeId> filters)
        {
            try
            {
                Log.Trace();

                apciPlusConnection.ArgumentNullExceptionOnNull(nameof(apciPlusConnection));

                var request = ArchitectureAnalyzer.DetectFactory(apciPlusConnection).CreateNodeRequest(apciPlusConnection);
                
                // Null metadata leaves Properties null instead of producing an empty property set.
                request.Properties = propertyMetadata != null ? propertyMetadata.ToNodeRequestProperties() : null;

                var filteredNodes = filters?.ToList();
                // ToList materialises the sequence once, so it is not enumerated twice for the
                // check and the filter; entries that are not NodeNameId are dropped.
                if (filteredNodes != null && filteredNodes.Any())
                {
                    request.Filter = filteredNodes.OfType<NodeNameId>().ToNodeRequestFilter();
                }

                // Only Management and Base property sets get an online data source, and it carries
                // no product id because no nodes are passed.
                if (propertyMetadata != null && (propertyMetadata.Properties == NodeProperties.Management || propertyMetadata.Properties == NodeProperties.Base))
                {
                    request.DataSources.Add(new ApciOnlineStorageClientData.OnlineDataSource(GetClientAdapter(null)));
                }

                Async.CallingContext = null;

                Log.Trace();

                return request;
            }
            catch (Exception ex)
            {
                Log.Error($"Unable to create node request {ex}");
                throw apciConverterExtensions.GetExceptionFromApciError(ex);
            }
        }

        public IVehicleFaultRequest GetVehicleFaultRequest(List<Node> nodes)
        {
            try
            {
                Log.Trace();

                var request =
                    (Tea2PlusVehicleFaultRequest)
                    ArchitectureAnalyzer.DetectFactory(apciPlusConnection).CreateVehicleFaultRequest();
                request.Connection = apciPlusConnection;
                request.DataSources.Add(new ApciOnlineStorageClientData.OnlineDataSource(GetClientAdapter(nodes)));
                // Fault reading uses the same vehicle conversion, so nodes without a usable Msw
                // module are not queried.
                request.SetVehicle(GetApciVehicle(nodes));
                Async.CallingContext = null;

                Log.Trace();
                return request;
            }
            catch (Exception ex)
            {
                Log.Error($"Unable to create Vehicle fault request {ex}");
                throw apciConverterExtensions.GetExceptionFromApciError(ex);
            }
        }

        /// <summary>
        /// Combines a routine-code filter with an Msw part-number filter, so only tests bound to
        /// this node's software match.
        /// </summary>
        public IOnVehicleTestRequest GetRoutineRequest(string routineCode, Node node)
        {
            try
            {
                Log.Trace();

                // A null result here makes the part-number lookup below throw, which the catch
                // converts.
                INode apciNode = ConvertToApciNode(node);
                IOnVehicleTestRequest request = ArchitectureAnalyzer.DetectFactory(apciPlusConnection).CreateOnVehicleTestRequest();
                request.SetNode(apciNode);
                request.Filter = FilterExpression<ITestFilter>.And(
                                    (ITestFilter)new TestCodeFilter(new string[] { routineCode }),
                                    (ITestFilter)new TestMswFilter(new string[] { apciNode.MswPartnumber }));
                request.DataSources.Add(new ApciOnlineStorageClientData.OnlineDataSource(GetClientAdapter(new List<Node>() { node })));
                // The request asks for the flagged properties combined as bits: definition and
                // binding data for the tests.
                request.Properties = new Tea2PlusTestProperties(TestProperty.Definition | TestProperty.Binding);
                Log.Trace();

                return request;
            }
            catch (Exception ex)
            {
                Log.Error("Unable to create GetRoutineRequest");
                throw apciConverterExtensions.GetExceptionFromApciError(ex);
            }
        }

        /// <summary>
        /// Builds the runner that executes a routine on one node; unlike the request builder it
        /// carries the fingerprint and connection.
        /// </summary>
        public IOnVehicleTestRun GetRoutineRun(Node node)
        {
            try
            {
                Log.Trace();

                INode apciNode = ConvertToApciNode(node);
                IOnVehicleTestRun onVehicleTestRun = ArchitectureAnalyzer.DetectFactory(apciPlusConnection).CreateOnVehicleTestRun();
                onVehicleTestRun.DataSources.Add(new ApciOnlineStorageClientData.OnlineDataSource(GetClientAdapter(new List<Node>() { node })));
                onVehicleTestRun.Fingerprint = new Fingerprint(fingerPrint);
                onVehicleTestRun.Connection = apciPlusConnection;
                onVehicleTestRun.SetNode(apciNode);

                Log.Trace();

                return onVehicleTestRun;
            }
            catch (Exception ex)
            {
                Log.Error("Unable to create GetRoutineRequest");
                throw apciConverterExtensions.GetExceptionFromApciError(ex);
            }
        }

        public IFaultClearing GetFaultClearingRequest(List<Node> nodes)
        {
            try
            {
                Log.Trace();

                apciPlusConnection.ArgumentNullExceptionOnNull(nameof(apciPlusConnection));

                IFaultClearing request = ArchitectureAnalyzer.DetectFactory(apciPlusConnection).CreateFaultClearing();
                request.Connection = apciPlusConnection;
                // Only the first node is used; an empty list passes null to SetNode, and a null
                // list makes FirstOrDefault throw inside the try.
                request.SetNode(nodes.FirstOrDefault() is { } firstNode ? ConvertToApciNode(firstNode) : null);

                Log.Trace();

                return request;
            }
            catch (Exception ex)
            {
                Log.Error("Unable to create FaultClearingRequest");
                throw apciConverterExtensions.GetExceptionFromApciError(ex);
            }
        }

        /// <summary>
        /// Needs only the connection, since it does not name any node.
        /// </summary>
        public IVehicleFaultClearing GetVehicleFaultClearingRequest()
        {
            try
            {
                Log.Trace();

                apciPlusConnection.ArgumentNullExceptionOnNull(nameof(apciPlusConnection));

                IVehicleFaultClearing request = ArchitectureAnalyzer.DetectFactory(apciPlusConnection).CreateVehicleFaultClearing();
                request.Connection = apciPlusConnection;

                Log.Trace();

                return request;
            }
            catch (Exception ex)
            {
                Log.Error("Unable to create VehicleFaultClearingRequest");
                throw apciConverterExtensions.GetExceptionFromApciError(ex);
            }
        }

        /// <summary>
        /// Delegates to the adapter given at construction; this class keeps its own connection
        /// reference.
        /// </summary>
        public void CloseConnection()
        {
            connectionAdapter.CloseConnection();
        }

        /// <summary>
        /// Stores the derived fingerprint for later builders and also returns it; any failure
        /// becomes an InvalidDataException with the cause attached.
        /// </summary>
        public string SetFingerprint(string partnerId)
        {
            try
            {
                var fingerprint = new FingerPrint(partnerId);
                fingerPrint = fingerprint.Fingerprint;
                return fingerPrint;
            }
            catch (Exception ex)
            {
                Log.Error($"Unable to create Fingerprint {ex}");
                throw new InvalidDataException("Unable to create Fingerprint ", ex);
            }
        }

        /// <summary>
        /// The vehicle's name is always empty and it may contain no nodes if none convert.
        /// </summary>
        private Vehicle GetApciVehicle(IEnumerable<Node> nodes)
        {
            var apciVehicle = new Vehicle
            {
                Name = "",
            };

            foreach (var apciNode in GetTea2PlusNodes(nodes))
            {
                apciVehicle.Nodes.Add(apciNode);
            }

            return apciVehicle;
        }

        /// <summary>
        /// Returns null unless the node id is a NodeNameId and the first Msw module has a non-empty
        /// part number. For example, family "3", type "12", position "1" becomes NodeName(3, 12, 1)
        /// together with the node's physical address.
        /// </summary>
        private static INode ConvertToApciNode(Node node)
        {
            if (node.NodeId is NodeNameId nodeNameId && node.GetModulesByType(ModuleType.Msw).FirstOrDefault() is { }
            )
            {
                if (!string.IsNullOrEmpty(node.GetModulesByType(ModuleType.Msw).FirstOrDefault()?.PartNumber))
                {
                    // ushort.Parse throws FormatException for non-numeric text and
                    // OverflowException for values above 65535 such as "70000", so malformed ids
                    // throw instead of returning null.
                    return new Tea2PlusNode(node.GetModulesByType(ModuleType.Msw).FirstOrDefault()?.PartNumber,
                        new NodeName(ushort.Parse(nodeNameId.Family), ushort.Parse(nodeNameId.Type),
                            ushort.Parse(nodeNameId.Position)), node.PhysicalAddress);
                }
            }

            return null;
        }

        private List<INode> GetTea2PlusNodes(IEnumerable<Node> nodes)
        {
            var tea2Nodes = new List<INode>();
            // Copying the input means the source sequence is enumerated only once; a null sequence
            // makes this constructor throw ArgumentNullException.
            var nodeToConvert = new List<Node>(nodes);

            foreach (var node in nodeToConvert)
            {
                var toConvert = ConvertToApciNode(node);
                if(toConvert != null) tea2Nodes.Add(toConvert);
            }

            return tea2Nodes;
        }

        /// <summary>
        /// Result keys are new Tea2PlusNode objects, each paired with the parameters whose source
        /// node shares the domain node's physical address, after the node's filter values are
        /// applied.
        /// </summary>
        private Dictionary<INode, List<IParameter>> GetTea2PlusNodesWithParameters(
            Dictionary<Node, List<Parameter>> parameters, List<IParameter> apciParameters, List<Node> updatedNodes)
        {
            var tea2ParametersByNode = new Dictionary<INode, List<IParameter>>();
            var nodesToConvert = new List<Node>(parameters.Keys);

            foreach (var node in nodesToConvert)
            {
                // A parameter listing several source nodes can match more than one domain node and
                // then appear under each.
                var apciParametersToChange =
                    apciParameters.Where(x =>
                        x.SourceNodes.OfType<ITea2PlusNodeId>()
                            .Any(sourceNode => sourceNode.PhysicalAddress == node.PhysicalAddress));
                var updatedParameters =
                    UpdateApciTransferableParameters(apciParametersToChange.ToList(), parameters[node]);
                // The node name comes from the original node's id, while the part number and
                // physical address in the key come from the matching updated node.
                var updatedNode = updatedNodes.FirstOrDefault(n => n.NodeId.Equals(node.NodeId));
                if (updatedNode is { })
                {
                    var nodeNameId = node.NodeId as NodeNameId;
                    // The part-number check reads the original node's Msw module, not the updated
                    // node's.
                    if (nodeNameId != null &&
                        !string.IsNullOrEmpty(node.GetModulesByType(ModuleType.Msw).FirstOrDefault()?.PartNumber))
                    {
                        tea2ParametersByNode.Add(new Tea2PlusNode(
                                updatedNode.GetModulesByType(ModuleType.Msw).FirstOrDefault()?.PartNumber,
                                new NodeName(ushort.Parse(nodeNameId.Family), ushort.Parse(nodeNameId.Type),
                                    ushort.Parse(nodeNameId.Position)),
                                updatedNode.PhysicalAddress),
                            updatedParameters);
                    }
                }
            }

            return tea2ParametersByNode;
        }

        /// <summary>
        /// Thin wrapper that materialises the service's result into a list.
        /// </summary>
        private List<IParameter> UpdateApciTransferableParameters(List<IParameter> apciParameters,
            List<Parameter> parameterFilter)
        {
            return SetApciParametersService.SetParametersValue(parameterFilter, apciParameters).ToList();
        }

        /// <summary>
        /// Collects values for all returned parameters, then adds those reported inside
        /// ParameterValueConflictException errors, so conflicting parameters are also written.
        /// </summary>
        private List<IParameter> UpdateApciParameters(IParameterResults apciParametersResults, List<Parameter> parameterFilter)
        {
            var parametersToChange = new List<IParameter>();
            parametersToChange.AddRange(SetApciParametersService.SetParametersValue(parameterFilter, apciParametersResults.ToList()));

            // Null Errors means no conflicts were reported, and only the normal results are used.
            if (apciParametersResults.Errors != null)
            {
                // Only inner exceptions are inspected; a conflict exception at the top level of an
                // error is not picked up.
                var results = apciParametersResults.Errors.Where(error => error.InnerException != null).Select(error => error.InnerException).OfType<ApciPlus.Error.ParameterValueConflictException>().ToList();

                if (results.Any())
                {
                    // Each conflicting parameter is sent to the service on its own, and the
                    // results are appended in the order the errors list them.
                    foreach (var parameter in results.SelectMany(x => x.NodeParameters.Values))
                    {
                        parametersToChange.AddRange(SetApciParametersService.SetParametersValue(parameterFilter, new List<IParameter>() { parameter }));
                    }
                }
            }

            return parametersToChange;
        }

        /// <summary>
        /// This and the two members below always throw NotSupportedException for this adapter.
        /// </summary>
        public IBroadcastControl GetBroadcastControl(List<Node> nodes, bool enabled)
        {
            throw new NotSupportedException("This is a Tea2 specific command. Added in interface in order to be able to mock it.");
        }

        public ISetEcuNormalMode SetEcuInNormalModeRequest(Node node)
        {
            throw new NotSupportedException("This is a Tea2 specific command. Added in interface in order to be able to mock it.");
        }

        public ITrafficRequest GetTrafficRequest(int duration)
        {
            throw new NotSupportedException("This is a Tea2 specific command. Added in interface in order to be able to mock it.");
        }

        public Infrastructure.Messages.Common.ISoftwareDownload CreateSoftwareDownload(Node node, string fingerPrintParam, IDictionary<string, Stream> streamReferences,
            IDataSource dataSource, IEnumerable<Parameter> transferableParameters, IEnumerable<IParameter> apciParameters,
            bool shouldOverrideToLowSpeedProgramming)
        {
            // The download is built from the connection, node, fingerprint, streams and data
            // source; the fixed flags true, true, false are passed regardless of
            // shouldOverrideToLowSpeedProgramming.
            return new Iso15765SoftwareDownload(apciPlusConnection, node, fingerPrintParam, streamReferences, true, true, false, dataSource);
        }
    }
}
