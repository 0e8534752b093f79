/*
 * Reads part numbers from product nodes and checks each node that the flow marked as successfully
 * programmed. The check has two parts: the MSW-type modules it reports must match its order
 * software package, and its chassis must match the product's. Each response adds its nodes to
 * receivedNodes, and on completion those nodes are filtered to programmed ones and validated.
 * Nodes that fail move from SuccessfullyProgrammedNodes to ValidationFailedProgrammedNodes, and
 * IsStateInputValid moves them back before the next attempt. On failure the state unsubscribes,
 * reports to the state context with a cancel state chosen by GetStateOnCancel and sends a
 * ReadNodesException to the observer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Filters;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Exceptions;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.Exceptions;
using Torronix.Apis.Domain.Products;


namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates
{
    /// <summary>
    /// Serves as a ProgrammingFlowState for reading nodes
    /// </summary>
    internal class NodeReaderState : StateBase
    {
        /// <summary>
        /// Uses WakeupState both as the next state and as the state on cancel.
        /// </summary>
        public NodeReaderState() : this(ProgrammingFlowState.WakeupState)
        {            
        }
        /// <summary>
        /// Collects the nodes from every response of one run; CreateRequest replaces it with a new
        /// list.
        /// </summary>
        private List<Node> receivedNodes = new List<Node>();
        /// <summary>
        /// The property set asked of each node in the request.
        /// </summary>
        private readonly NodeProperties nodeProperties = NodeProperties.PartNumbers;

        /// <summary>
        /// Uses default nextState for this state and next state if cancel is clicked  in UI
        /// </summary>
        public NodeReaderState(ProgrammingFlowState stateOnCancel) : base(nameof(NodeReaderState))
        {
            // The next state is fixed, whichever constructor is used; only the cancel state
            // varies.
            NextState = ProgrammingFlowState.WakeupState;
            this.StateOnCancel = stateOnCancel;
        }

        public override bool IsRestorable()
        {
            return true;
        }

        protected override IRequest CreateRequest()
        {
            // A new list per request keeps nodes read in an earlier run out of this validation.
            receivedNodes = new List<Node>();
            return new NodeReaderRequest(
                new NodePropertyMetadata(nodeProperties),
                new NodeFilterMetadata<List<NodeId>>(new List<NodeId>()),
                stateContext.Identifier,
                new ProgressStatus(GetProgrammingState()),
                stateContext.Log,
                true);
        }

        protected override void OnNextSpecificAction(Infrastructure.Messages.Interfaces.IResponse response)
        {
            if (response is NodeReaderResponseBase responseMessage)
            {
                // One run may deliver several responses, and each adds its nodes; responses of
                // other types are ignored.
                receivedNodes.AddRange(responseMessage.NodeResults);
            }
        }

        protected override void OnCompletedSpecificAction(Infrastructure.Messages.Interfaces.IResponse response,
            System.IObserver<Infrastructure.Messages.Interfaces.IResponse> observer)
        {
            // Cleared first so the list ends up holding only nodes that fail this validation,
            // which ValidateNodeProgramming adds.
            stateContext.StateData.ValidationFailedProgrammedNodes.Clear();

            // Nodes that were read but not programmed in this flow are left out of the check.
            var filteredNodes = receivedNodes.Where(n => stateContext.StateData.SuccessfullyProgrammedNodes.Contains(n.NodeId)).ToList();
            
            // Check part numbers
            var validationResult = ValidateNodeProgramming(filteredNodes);
            if (validationResult.Any())
            {
                var failResult = new NodeProgrammingMSWValidationFailedException("Part number validation failed", validationResult);
                stateContext.Log.Error(string.Join(";", validationResult.Values));
                stateContext.Log.Trace($"[{nameof(LoggingRules.Exceptions)}] NodeReaderState NOK");
                // By now the failed nodes have been removed from SuccessfullyProgrammedNodes, so
                // the cancel state depends only on nodes that passed.
                stateContext.OnErrorAction(failResult, GetStateOnCancel());
                Unsubscribe();
                observer.OnError(ToOuterException(failResult));
            }
            else base.OnCompletedSpecificAction(response, observer);
        }

        protected override Exception ToOuterException(Exception ex)
        {
            return new ReadNodesException("An error occurred when reading nodes.", ex);
        }

        public override ProgrammingState GetProgrammingState()
        {
            return ProgrammingState.NodeReader;
        }

        protected override void ErrorResponseAction(System.IObserver<Infrastructure.Messages.Interfaces.IResponse> observer, ErrorResponse response)
        {
            // No node can be verified after an error response, so every programmed node is marked
            // failed; GetStateOnCancel then finds the list empty and returns FaultAwareState.
            stateContext.StateData.ValidationFailedProgrammedNodes.AddRange(stateContext.StateData.SuccessfullyProgrammedNodes);
            stateContext.StateData.SuccessfullyProgrammedNodes.Clear();
            stateContext.Log.Error($"Received error response from: {response.Error}");
            stateContext.Log.Trace($"[{nameof(LoggingRules.Exceptions)}] NodeReaderState NOK");
            Unsubscribe();
            stateContext.OnErrorAction(ToOuterException(response.Error), GetStateOnCancel());
            observer.OnError(ToOuterException(response.Error));
        }        
        /// <summary>
        /// Returns one message per failed node, keyed by the expected node, or an empty dictionary
        /// when all pass; it also moves failed node ids between the two state lists.
        /// </summary>
        private Dictionary<Node, string> ValidateNodeProgramming(List<Node> nodeResults)
        {
            var programmedNodes = stateContext.StateData.OrderSoftwareData.SoftwarePackages
                .Where(n => stateContext.StateData.SuccessfullyProgrammedNodes.Contains(n.Node.NodeId))
                .Select(package => package.Node);

            var chassisId = stateContext.Product.ProductId.ChassisId;

            var errorList = new Dictionary<Node, string>();
            var validationModuleTypes = new List<ModuleType> { ModuleType.MSW, ModuleType.MSWATEU, ModuleType.MSWATLA };

            foreach (var node in programmedNodes)
            {
                // Null when the node was not in the read results; receivedPartNumbers is then null
                // too and the node fails.
                var nodeWithPartNumber = nodeResults.FirstOrDefault(x => x.NodeId.Equals(node.NodeId));
                var expectedPartNumbers = node.Modules.Where(m => validationModuleTypes.Contains(m.Type))
                    .Select(mod => new KeyValuePair<ModuleType, string>(mod.Type, mod.PartNumber)).ToList();

                var receivedPartNumbers = nodeWithPartNumber?.Modules.Where(m => validationModuleTypes.Contains(m.Type))
                    .Select(mod => new KeyValuePair<ModuleType, string>(mod.Type, mod.PartNumber))
                    .ToList();

                if (receivedPartNumbers != null)
                {
                    // Compares type and part number pairs by value, and only expected pairs count.
                    // Expected {MSW:A} passes against received {MSW:A, MSWATEU:B} but fails
                    // against {MSW:C}.
                    var resultDifference = expectedPartNumbers.Except(receivedPartNumbers);
                    // A node passes only if its reported ProductId and ChassisId are present and
                    // the chassis equals the product's; a null chassis fails.
                    if (!resultDifference.Any() && ((nodeWithPartNumber?.ProductId != null && nodeWithPartNumber.ProductId.ChassisId != null && nodeWithPartNumber.ProductId.ChassisId.Equals(chassisId))))
                    {
                        continue;
                    }
                    
                }

                // A node missing from the read results shows an empty received list in the
                // message.
                var receivedNodePartNumbers = receivedPartNumbers == null ? new List<string>() : receivedPartNumbers.Select(m => $"{m.Key}:{m.Value}");
                var message = $"Node [{node.NodeId}] - Expected part numbers: [{string.Join(",", expectedPartNumbers.Select(m => $"{m.Key}:{m.Value}"))}]" +
                              $", Received part numbers: [{string.Join(",", receivedNodePartNumbers)}]" +
                              $", Expected chassis: [{chassisId}], Programmed node chassis: [{nodeWithPartNumber?.ProductId?.ChassisId}]";

                errorList.Add(node, message);
                stateContext.StateData.ValidationFailedProgrammedNodes.Add(node.NodeId);
                // programmedNodes is enumerated lazily over SoftwarePackages, so removing from
                // this list does not change the sequence being iterated.
                stateContext.StateData.SuccessfullyProgrammedNodes.Remove(node.NodeId);
            }
            return errorList;
        }

        /// <summary>
        /// Returns FaultAware or the cancel state
        /// </summary>
        protected override ProgrammingFlowState GetStateOnCancel()
        {
            // If at least one node is still programmed, the configured cancel state is used. If
            // every node failed or was cleared, the flow goes to FaultAwareState.
            if (stateContext.StateData.SuccessfullyProgrammedNodes.Any())
            {
                return StateOnCancel;
            }
            return ProgrammingFlowState.FaultAwareState;
        }

        /// <summary>
        /// Verifies if last state reported nodes as programmed. We move the nodes that failed validation back to
        /// programmedNodes
        /// </summary>
        protected override bool IsStateInputValid()
        {
            // Failed nodes are moved back so a retry validates them again; a node already on the
            // programmed list is not added a second time.
            foreach (var nodeId in stateContext.StateData.ValidationFailedProgrammedNodes)
            {
                // Prevents duplicate ids when a node is in both lists.
                if (!stateContext.StateData.SuccessfullyProgrammedNodes.Contains(nodeId))
                {
                    stateContext.StateData.SuccessfullyProgrammedNodes.Add(nodeId);
                }
            }
            // False when no node is left to validate, so the state has no valid input.
            return stateContext.StateData.SuccessfullyProgrammedNodes.Any(); 
        }        
    }
}
