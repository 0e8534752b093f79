/*
 * Holds the state of one product-programming flow so it can be cached and restored as JSON.
 * ToJsonObject writes each field under a camel-case key through StateCacheJsonSerializer.
 * FromJsonObject reads those same keys back through StateCacheJsonDeserializer into a fresh
 * instance, so a key renamed in one method must be renamed in the other. GetProgrammingStatus sums
 * up the overall result with the order's job id and the collected error reports.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Nams.ReportProgrammingChanges;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.OperationDefinitions;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.StateDataParsers;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates
{
    /// <summary>
    /// Collection properties start as empty instances, so a newly constructed object can be
    /// appended to without null checks.
    /// </summary>
    internal class CachedStateData
    {
        public ProgrammingFlowState LastState { get; set; }
        public ProgrammingFlowState CurrentState { get; set; }
        public string PartnerId { get; set; }
        public List<Node> Nodes { get; set; } = new List<Node>();
        public OrderSoftwareData OrderSoftwareData { get; set; } = new OrderSoftwareData();
        /// <summary>
        /// Starts true, so a flow that never records a failure reports success.
        /// </summary>
        public bool ProgrammingStatus { get; set; } = true;
        public List<ProgrammingErrorReport> ProgrammingErrorReports { get; set; } = new List<ProgrammingErrorReport>();
        /// <summary>
        /// Keyed by Node, so lookups and duplicate detection depend on how Node defines equality.
        /// </summary>
        public Dictionary<Node, List<Parameter>> TransferableParameters { get; set; } = new Dictionary<Node, List<Parameter>>();
        public List<Parameter> UnpackagedParameters { get; set; } = new List<Parameter>();
        public List<NodeId> SuccessfullyProgrammedNodes { get; set; } = new List<NodeId>();
        public List<NodeId> ValidationFailedProgrammedNodes { get; set; } = new List<NodeId>();
        /// <summary>
        /// Neither this list, StartedProgrammedNodes nor KeyCyclingRequired is written by
        /// ToJsonObject, so an instance restored by FromJsonObject has them empty and false.
        /// </summary>
        public List<NodeId> NodesWithActiveDts { get; set; } = new List<NodeId>();
        public List<NodeId> StartedProgrammedNodes { get; set; } = new List<NodeId>();
        public bool KeyCyclingRequired { get; set; }
        public OperationDefinition OperationDefinitions { get; set; }
        public ProductId ProductIdentifier { get; set; }
        
             
        /// <summary>
        /// Builds a new status on every call from the current flag, OrderSoftwareData.JobId and the
        /// live error-report list.
        /// </summary>
        public ProgrammingStatus GetProgrammingStatus()
            => new ProgrammingStatus(ProgrammingStatus, OrderSoftwareData.JobId, ProgrammingErrorReports);

        /// <summary>
        /// Assigning through a dynamic JObject turns each property name into a JSON key, while the
        /// builder turns domain types into JSON tokens.
        /// </summary>
        public JObject ToJsonObject()
        {
            dynamic jobj = new JObject();
            var builder = new StateCacheJsonSerializer();

            jobj.lastState = LastState;
            jobj.currentState = CurrentState;
            jobj.partnerId = PartnerId;
            jobj.nodes = builder.BuildNodes(Nodes);
            jobj.orderSoftwareData = builder.BuildOrderSoftwareData(OrderSoftwareData);
            jobj.programmingStatus = ProgrammingStatus;
            jobj.programmingErrorReports = builder.BuildProgrammingErrorReport(ProgrammingErrorReports);
            jobj.transferableParameters = builder.BuildTransferableParameters(TransferableParameters);
            jobj.unpackagedParameters = builder.BuildParameters(UnpackagedParameters);
            jobj.succesfullProgrammedNodes = builder.BuildNodeIdList(SuccessfullyProgrammedNodes);
            jobj.validationFailedProgrammedNodes = builder.BuildNodeIdList(ValidationFailedProgrammedNodes);
            jobj.operationDefinition = builder.BuildOperationDefinition(OperationDefinitions);
            jobj.productIdentifier = builder.BuildProductIdentifier(ProductIdentifier);

            return jobj;
        }

        /// <summary>
        /// Neither reads nor changes this instance and returns a new one, so it can be called on
        /// any instance, including an empty one.
        /// </summary>
        public CachedStateData FromJsonObject(dynamic jobj)
        {
            CachedStateData result = new CachedStateData();
            var deserializer = new StateCacheJsonDeserializer();
            // Enum.Parse ignores case and accepts a member name or a numeric string, so the value
            // parses whichever form the JSON holds. An unrecognised value throws
            // ArgumentException.
            result.LastState = (ProgrammingFlowState)Enum.Parse(typeof(ProgrammingFlowState), jobj.lastState.ToString(), true);
            result.CurrentState = (ProgrammingFlowState)Enum.Parse(typeof(ProgrammingFlowState), jobj.currentState.ToString(), true);
            result.PartnerId = jobj.partnerId;
            result.Nodes = deserializer.GetNodes(jobj.nodes);
            result.OrderSoftwareData = deserializer.GetOrderSoftware(jobj.orderSoftwareData);
            // Relies on the dynamic runtime converting the JSON token to bool. A missing or
            // non-boolean value fails at run time.
            result.ProgrammingStatus = jobj.programmingStatus;
            result.ProgrammingErrorReports = deserializer.GetProgrammingErrorReport(jobj.programmingErrorReports);
            result.TransferableParameters = deserializer.GetTransferableParameters(jobj.transferableParameters);
            result.UnpackagedParameters = deserializer.GetParameters(jobj.unpackagedParameters);
            // Reads the key with exactly the spelling that ToJsonObject writes.
            result.SuccessfullyProgrammedNodes = deserializer.GetNodeIds(jobj.succesfullProgrammedNodes);
            result.ValidationFailedProgrammedNodes = deserializer.GetNodeIds(jobj.validationFailedProgrammedNodes);
            result.OperationDefinitions = deserializer.GetOperationDefinition(jobj.operationDefinition);
            result.ProductIdentifier = deserializer.GetProductIdentifier(jobj.productIdentifier);

            return result;
        }
    }
}
