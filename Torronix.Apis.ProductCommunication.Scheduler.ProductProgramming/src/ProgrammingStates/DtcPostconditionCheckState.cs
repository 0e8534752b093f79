/*
 * Reads faults from the Tea2 nodes currently counted as successfully programmed and fails the
 * state if any of them reports one specific active stored fault. Validation first moves nodes
 * flagged on an earlier run back into SuccessfullyProgrammedNodes and empties the failure list, so
 * a restored run checks them again. OnNextSpecificAction collects matching nodes into
 * failedNodesId while responses arrive. OnCompletedSpecificAction then moves those nodes to
 * NodesWithActiveDts and raises a DtcReadingFailedException to both the context and the observer,
 * or defers to the base completion when none were found.
 */
namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Adapter.Common;
    using Domain.Faults;
    using Domain.Products;
    using Exceptions;
    using Infrastructure.Messages.Common;
    using Infrastructure.Messages.SAEJ1587;
    using Infrastructure.Messages.Interfaces;
    using Scheduler.Activity.Requests;

    class DtcPostconditionCheckState : StateBase
    {
        public DtcPostconditionCheckState() : base(nameof(DtcPostconditionCheckState))
        {
            // NextState points at the Tls state.
            NextState = ProgrammingFlowState.Tls;
        }

        protected override bool IsStateInputValid()
        {
            // Validation has side effects: nodes with active DTCs from a previous run are returned
            // to the successful list so that they are read again.
            stateContext.StateData.SuccessfullyProgrammedNodes.AddRange(stateContext.StateData.NodesWithActiveDts);
            stateContext.StateData.NodesWithActiveDts.Clear();
            failedNodesId.Clear();
            // Nodes of other protocols are never read, so without a Tea2 node the input is
            // invalid.
            return stateContext.StateData.SuccessfullyProgrammedNodes.Any(x => x.Protocol == Protocols.Tea2);
        }

        protected override void OnNextSpecificAction(IResponse response)
        {
            if (response is J1587FaultReaderResponse faultReaderResponse)
            {
                stateContext.Log.Trace(
                    $"Received faultIdentifiers [{string.Join(", ", faultReaderResponse.FaultResults.Select(fault => fault.ToString()))}]");
                foreach (var fault in faultReaderResponse.FaultResults)
                {
                    // A fault counts only if its identifier equals Tea2FaultIdentifier(Stored,
                    // 253, 2) and its status is active; every other fault is only logged.
                    if (fault.Identifier is Tea2FaultIdentifier faultIdentifier &&
                        faultIdentifier.Equals(new Tea2FaultIdentifier(Tea2FaultType.Stored, 253, 2)) &&
                        fault.FaultStatus.IsActive)
                    {
                        stateContext.Log.Trace($"Received active faultIdentifier for node [{fault.NodeId}]");
                        // A node can be added more than once if several results match.
                        failedNodesId.Add(fault.NodeId);
                    }
                }
            }
        }

        protected override void OnCompletedSpecificAction(IResponse response, IObserver<IResponse> observer)
        {
            if (failedNodesId.Any())
            {
                stateContext.Log.Trace($"[{LoggingRules.VEHICLE_STATUS_DTC}] {Name} NOK");
                // Distinct keeps duplicates out; for example, a node reported twice is removed
                // once and added once to NodesWithActiveDts.
                foreach (var failedNodeId in failedNodesId.Distinct())
                {
                    stateContext.StateData.SuccessfullyProgrammedNodes.Remove(failedNodeId);
                    stateContext.StateData.NodesWithActiveDts.Add(failedNodeId);
                }

                DtcPostconditionCheckFailed(observer);
            }
            else
            {
                base.OnCompletedSpecificAction(response, observer);
            }
        }

        private void DtcPostconditionCheckFailed(IObserver<IResponse> observer)
        {
            // The message is built after the move, so it lists the nodes just flagged.
            var exception = new DtcPostconditionCheckFailedException(
                "Dtc postcondition check failed. The following node(s) has an active dtc set: [" +
                string.Join(", ", stateContext.StateData.NodesWithActiveDts.Select(nodeId => nodeId.ToString())) +
                "]");


            stateContext.Log.Trace("Dtc reader request completed with active DTCs.  The following dtc(s) are set: [" +
                                   string.Join(", ",
                                       stateContext.StateData.NodesWithActiveDts.Select(nodeId => nodeId.ToString())) +
                                   "]");
            // ToOuterException is called twice, so the context and the observer receive separate
            // wrapper instances around the same inner exception.
            Unsubscribe();
            // GetStateOnCancel runs after the failed nodes were removed; if the only successful
            // node failed, it returns Tls, otherwise it returns this check again.
            stateContext.OnErrorAction(ToOuterException(exception), GetStateOnCancel());
            observer.OnError(ToOuterException(exception));
        }

        public override bool IsRestorable()
        {
            return true;
        }

        protected override IRequest CreateRequest()
        {
            return new FaultReaderRequest(
                stateContext.StateData.SuccessfullyProgrammedNodes.Where(x => x.Protocol == Protocols.Tea2).ToList(), true,
                FaultReaderFilter.All, stateContext.Identifier,
                new ProgressStatus(GetProgrammingState()), stateContext.Log);
        }

        /// <summary>
        /// Reruns this check while any node is still counted as successfully programmed, otherwise
        /// continues to Tls.
        /// </summary>
        protected override ProgrammingFlowState GetStateOnCancel()
        {
            if (stateContext.StateData.SuccessfullyProgrammedNodes.Any())
            {
                return ProgrammingFlowState.DtcPostconditionCheck;
            }

            return ProgrammingFlowState.Tls;
        }

        protected override Exception ToOuterException(Exception ex)
        {
            return new DtcReadingFailedException("An error occurred when reading tea2 dtcs from vehicle.", ex);
        }

        public override ProgrammingState GetProgrammingState()
        {
            return ProgrammingState.DtcPostconditionCheck;
        }

        /// <summary>
        /// The list is reused across runs and is emptied during validation before each request.
        /// </summary>
        private readonly List<NodeId> failedNodesId = new List<NodeId>();
    }
}
