/*
 * Checks the nodes in the state data for fault codes that block programming. CreateRequest asks
 * for a status-only fault read covering every node id, and each response passed to
 * OnNextSpecificAction adds to two instance lists. One list holds active faults equal to either of
 * two fixed Tea2Plus identifiers. The other holds ids of nodes that report a set Tea2 invalidation
 * fault but lack the required modules with part numbers. At completion, an entry in either list
 * fails the state; otherwise completion goes to the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.Apis.Domain.Faults;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.StateController;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.Exceptions;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates
{
    internal class DtcPreconditionCheckState : StateBase
    {
        /// <summary>
        /// SID and FMI that, together with the invalidation fault type, build the one Tea2
        /// identifier that triggers the node module check.
        /// </summary>
        private const ushort Tea2InvalidationReadoutSid = 253;
        private const byte Tea2InvalidationReadoutFmi = 2;
        /// <summary>
        /// Filled across every response and never cleared here, so a fault from any response fails
        /// the state at completion.
        /// </summary>
        private readonly List<Tea2PlusFaultIdentifier> faults = new List<Tea2PlusFaultIdentifier>();
        /// <summary>
        /// Entries are added without a duplicate check, so the same node id can appear more than
        /// once.
        /// </summary>
        private readonly List<NodeId> failedNodesId = new List<NodeId>();

        /// <summary>
        /// A successful check moves on to DownloadState unless the caller passes another state.
        /// </summary>
        public DtcPreconditionCheckState(ProgrammingFlowState nextState = ProgrammingFlowState.DownloadState)
            : base("DtcPreconditionCheckState")
        {
            NextState = nextState;
        }

        /// <summary>
        /// Returns false when the state data holds no nodes; ValidationFailedAction reports that
        /// case.
        /// </summary>
        protected override bool IsStateInputValid()
        {
            return stateContext.StateData.Nodes.Any();
        }

        protected override void OnNextSpecificAction(IResponse response)
        {
            var faultReaderResponse = response as FaultReaderResponseBase;
            // Responses of any other type add nothing to either list.
            if (faultReaderResponse != null)
            {
                foreach (var faultResult in faultReaderResponse.FaultResults)
                {
                    var tea2FaultIdentifier = faultResult.Identifier as Tea2FaultIdentifier;
                    // Equality with a freshly built identifier picks out only the invalidation
                    // fault with the fixed SID and FMI.
                    if (tea2FaultIdentifier != null && tea2FaultIdentifier.Equals(new Tea2FaultIdentifier(Tea2FaultType.Tea2InvalidationFaultType, Tea2InvalidationReadoutSid, Tea2InvalidationReadoutFmi)))
                    {
                        stateContext.Log.Trace("Received faults [" + string.Join(", ", faultReaderResponse.FaultResults.Select(fault => fault.ToString())) + "]");
                        var nodeToCheck = stateContext.StateData.Nodes.FirstOrDefault(n => n.NodeId.Equals(faultResult.NodeId));
                        // The fault's active flag sets how strict the check is: an active
                        // invalidation fault needs Rsp, Vecu and Cpc3 modules, and an inactive one
                        // needs only Rsp and Vecu.
                        if (!IsJ1587NodeValid(nodeToCheck,faultResult.FaultStatus.IsActive)) {
                            failedNodesId.Add(faultResult.NodeId);
                            stateContext.Log.Trace($"Cannot read transferable parameters for node [{faultResult.NodeId}]. Node is invalid. ");
                        }
                    }
                }

                stateContext.Log.Trace("Received dtcs [" + string.Join(", ", faultReaderResponse.FaultResults.Select(fault => fault.ToString())) + "]");
                // Keeps a fault only when it is active, is a Tea2PlusFaultIdentifier and equals
                // one of the two fixed U3 identifiers; an active U3 with 0x41 is added, the same
                // identifier inactive is not.
                faults.AddRange(
                    faultReaderResponse.FaultResults
                        .Where(fault => fault.FaultStatus.IsActive)
                        .Select(fault => fault.Identifier)
                        .Where(identifier => identifier is Tea2PlusFaultIdentifier)
                        .Cast<Tea2PlusFaultIdentifier>()
                        .Where(id => id.Equals(new Tea2PlusFaultIdentifier("U3", 0, 0x41)) || id.Equals(new Tea2PlusFaultIdentifier("U3", 0, 0x46)))
                        .ToList());
            }
        }

        /// <summary>
        /// A single collected fault or failed node is enough to take the error path instead of
        /// normal completion.
        /// </summary>
        protected override void OnCompletedSpecificAction(IResponse response, IObserver<IResponse> observer)
        {
            if (faults.Any() || failedNodesId.Any())
            {
                ReportDtcPreconditionCheckFailed(observer, faults, failedNodesId);
            }
            else
            {
                base.OnCompletedSpecificAction(response, observer);
            }
        }

        /// <summary>
        /// Full progress is reported first, then the state fails with a missing-nodes exception.
        /// </summary>
        protected override void ValidationFailedAction(IObserver<IResponse> observer)
        {
            ReportFullProgress(observer);
            ReportDtcPreconditionCheckFailed(observer, new DtcPreconditionCheckFailedException("Dtc precondition check failed because input nodes are missing"));
        }

        /// <summary>
        /// Logs the collected fault identifiers, then takes the same error steps as the overload
        /// below.
        /// </summary>
        private void ReportDtcPreconditionCheckFailed(IObserver<IResponse> observer, IEnumerable<Tea2PlusFaultIdentifier> activeFaults, IEnumerable<NodeId> nodeIds)
        {
            var exception = new DtcPreconditionCheckFailedException("Dtc reader request completed with active DTCs.");
            stateContext.Log.Error("Dtc reader request completed with active DTCs. The following dtc(s) are set: [" + string.Join(", ", activeFaults.Select(dtc => dtc.ToString())) + "]");
            stateContext.Log.Trace($"[{LoggingRules.CommonLogCode}]  {Name} NOK");
            Unsubscribe();
            stateContext.OnErrorAction(exception);
            observer.OnError(exception);
        }

        /// <summary>
        /// Steps run in order: log, Unsubscribe, the context's error action, then the observer's
        /// error.
        /// </summary>
        private void ReportDtcPreconditionCheckFailed(IObserver<IResponse> observer, Exception dtcPreconditionCheckFailedException)
        {
            stateContext.Log.Trace($"[{LoggingRules.CommonLogCode}]  {Name} NOK");
            Unsubscribe();
            stateContext.OnErrorAction(dtcPreconditionCheckFailedException);
            observer.OnError(dtcPreconditionCheckFailedException);
        }

        protected override IRequest CreateRequest()
        {
            // Reads faults for all node ids in the state data, tagging progress with this state's
            // programming state.
            return new FaultReaderRequest(stateContext.StateData.Nodes.Select(n => n.NodeId).ToList(), false, FaultReaderFilter.StatusOnly, stateContext.Identifier, new ProgressStatus(GetProgrammingState()), stateContext.Log);
        }

        protected override Exception ToOuterException(Exception ex)
        {
            // Any reading error is wrapped, with the original error kept as the inner exception.
            return new DtcReadingFailedException("An error occurred when reading dtcs from vehicle.", ex);
        }

        public override ProgrammingState GetProgrammingState()
        {
            return ProgrammingState.DtcPreconditionCheck;
        }

        private bool IsJ1587NodeValid(Node node,bool isActive)
        {
            if(!isActive)
            {
                var tea2Valid = IsJ1587ComponentValid(node, ModuleType.Rsp);
                var vecuValid = IsJ1587ComponentValid(node, ModuleType.Vecu);
                return tea2Valid &&  vecuValid;
            }
            var tea2IsValid = IsJ1587ComponentValid(node, ModuleType.Rsp);
            var vecuIsValid = IsJ1587ComponentValid(node, ModuleType.Vecu);
            var cpc3IsValid = IsJ1587ComponentValid(node, ModuleType.Cpc3);
            return tea2IsValid && vecuIsValid && cpc3IsValid;
        }

        private bool IsJ1587ComponentValid(Node tea2Node, ModuleType moduleType)
        {
            switch (moduleType)
            {
                case ModuleType.Rsp:
                case ModuleType.Vecu:
                case ModuleType.Cpc3:
                        // A module counts only when its type matches and its part number is
                        // neither null nor empty; other module types throw NotSupportedException.
                        return tea2Node.Modules.Any(m => m.Type == moduleType && !string.IsNullOrEmpty(m.PartNumber));
                default:
                    throw new System.NotSupportedException("Not used with this module type.");
            }

        }
    }
}
