/*
 * Contract for producing APCI command objects for one connection: parameter reads and updates for
 * a node or a whole vehicle, node queries, fault reading and clearing, broadcast control, normal
 * mode, traffic requests, routines, parameter monitoring and software download. It also exposes
 * the log, parameter service, connection and gateway those builders use.
 */
using System;
using System.Collections.Generic;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.ApciPlus.Communication;
using System.IO;
using ISoftwareDownload = Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.ISoftwareDownload;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Extensions
{
    internal interface IApciFactoryRequests
    {
        ILog Log { get; }

        Parameters.ISetApciParametersService SetApciParametersService { get; }

        /// <summary>
        /// Has a setter, so the connection used by later requests can be swapped.
        /// </summary>
        IConnection Connection { get; set; }

        ServicesGateway.IPingAccessGateway Gateway { get; }

        /// <summary>
        /// Returns two results: the update request, plus a list of exceptions through the out
        /// parameter.
        /// </summary>
        IVehicleParameterUpdate GetVehicleParameterUpdateRequest(List<Node> nodes, IParameterResults parameters, List<Parameter> parameterFilter, out List<Exception> invalidParameters);

        IVehicleParameterRequest GetVehicleParameterRequest(List<Node> nodes, IParameterContext context, IParametersFilter filter);

        IParameterRequest GetParameterRequest(Node node, IParameterContext context, IParametersFilter filter);

        IParameterUpdate GetParameterUpdateRequest(Dictionary<Node, List<Parameter>> parameters, List<IParameter> parameterResult, List<Node> updatedNodes);

        INodeRequest GetNodeRequest(NodePropertyMetadata propertyMetadata, IEnumerable<NodeId> filters);

        IVehicleFaultRequest GetVehicleFaultRequest(List<Node> nodes);

        IFaultClearing GetFaultClearingRequest(List<Node> nodes);

        IVehicleFaultClearing GetVehicleFaultClearingRequest();

        IBroadcastControl GetBroadcastControl(List<Node> nodes, bool enabled);

        ISetEcuNormalMode SetEcuInNormalModeRequest(Node node);

        ITrafficRequest GetTrafficRequest(int duration);

        IDataSource CreateOnlineDataSource();

        IOnVehicleTestRequest GetRoutineRequest(string routineCode, Node node);

        IOnVehicleTestRun GetRoutineRun(Node node);

        IParameterMonitoring GetParameterMonitoring(Node node, uint interval, List<IParameter> parameters);

        void CloseConnection();

        string SetFingerprint(string partnerId);

        /// <summary>
        /// Streams are supplied in a dictionary keyed by string, and transferable parameters come
        /// in both domain and APCI forms. Low-speed programming stays off unless the last argument
        /// is true.
        /// </summary>
        ISoftwareDownload CreateSoftwareDownload(Node node, string fingerPrint, IDictionary<string, Stream> streamReferences, IDataSource dataSource, IEnumerable<Parameter> transferableParameters, IEnumerable<IParameter> apciTransferableParameters, bool shouldOverrideToLowSpeedProgramming = false);
    }
}
