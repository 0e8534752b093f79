/*
 * Clears diagnostic trouble codes on the context's nodes by sending fault clearance requests,
 * first for Tea2Plus nodes and then, after the key cycling delay, for Tea2 nodes, before handing
 * completion to the base class. The onCompleteAction field carries this chaining between the two
 * requests: building the Tea2Plus request sets it and building the Tea2 request clears it. A
 * failed clearance does not fail the flow: the error is logged and recorded as a job-critical
 * report, progress is reported as full, and the state moves on to NextState.
 */
namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Exceptions;
    using Infrastructure.Messages.Common;
    using Infrastructure.Messages.SAEJ1939;
    using Infrastructure.Messages.Interfaces;
    using Nams.ReportProgrammingChanges;
    using Scheduler.Activity.Requests;

    [Serializable]
    class DtcClearanceState : StateBase
    {
        public DtcClearanceState() : base(nameof(DtcClearanceState))
        {
            // Tls is the next state both after a successful clearance and after an error, since
            // ErrorOnClearance also moves to NextState.
            NextState = ProgrammingFlowState.Tls;
            // One progress object is shared by the Tea2Plus and the Tea2 request.
            dtcClearProgress = new ProgressStatus(GetProgrammingState());
        }

        protected override IRequest CreateRequest()
        {
            var tea2PlusNodes =
                stateContext.StateData.Nodes.Where(node => node.IsTea2PlusNode).Select(n => n.NodeId).ToList();
            var tea2Nodes =
                stateContext.StateData.Nodes.Where(node => node.IsTea2Node).Select(n => n.NodeId).ToList();

            // With only Tea2 nodes a single Tea2 request is sent; with both kinds, the Tea2Plus
            // request goes first and the Tea2 request is chained from its completion.
            if (tea2PlusNodes.Any())
            {
                return CreateTea2PlusRequest(tea2PlusNodes, tea2Nodes);
            }

            return CreateTea2Request(tea2Nodes);
        }

        private IRequest CreateTea2PlusRequest(System.Collections.Generic.List<Domain.Products.NodeId> tea2PlusNodes,
            System.Collections.Generic.List<Domain.Products.NodeId> tea2Nodes)
        {
            // Runs when the Tea2Plus request completes, waiting for the key cycling delay before
            // either starting the Tea2 request or finishing the state.
            onCompleteAction = async (response, observer) =>
            {
                await Task.Delay(KeyCyclingConfiguration.KeyCyclingDelay);
                if (tea2Nodes.Any())
                {
                    // CreateTea2Request resets onCompleteAction, so when this second request
                    // completes, OnCompletedSpecificAction falls through to the base handling.
                    ExecuteRequest(CreateTea2Request(tea2Nodes));
                }
                else
                {
                    base.OnCompletedSpecificAction(response, observer);
                }
            };

            return new FaultClearanceRequest(tea2PlusNodes, Domain.Products.Protocols.Tea2Plus, stateContext.Identifier,
                dtcClearProgress, stateContext.Log);
        }

        private FaultClearanceRequest CreateTea2Request(System.Collections.Generic.List<Domain.Products.NodeId> tea2Nodes)
        {
            var request = new FaultClearanceRequest(tea2Nodes, Domain.Products.Protocols.Tea2,
                stateContext.Identifier, dtcClearProgress, stateContext.Log);
            // Cleared so that completion of this request ends the state instead of running the
            // chaining callback again.
            onCompleteAction = null;

            return request;
        }

        protected override bool IsStateInputValid()
        {
            // Only requires at least one node; the Tea2 and Tea2Plus flags are not checked here.
            return stateContext.StateData.Nodes.Any();
        }

        protected override Exception ToOuterException(Exception ex)
        {
            return new ClearDtcsException("An error occured when clearing dtcs", ex);
        }

        public override ProgrammingState GetProgrammingState()
        {
            return ProgrammingState.DtcCleaning;
        }

        protected override void OnErrorHandler(Exception x, IObserver<IResponse> observer)
        {
            ErrorOnClearance(x, observer);
        }

        protected override void ErrorResponseAction(IObserver<IResponse> observer, ErrorResponse response)
        {
            OnErrorHandler(response.Error, observer);
        }

        /// <summary>
        /// Reports the error through a log entry and an error report, then completes the observer
        /// normally instead of calling OnError, so the flow continues.
        /// </summary>
        private void ErrorOnClearance(
            Exception x,
            IObserver<IResponse> observer)
        {
            ReportFullProgress(observer);
            stateContext.Log.Error(string.Format("Received error response from DTC Clearing request: {0}", x));
            stateContext.Log.Trace(string.Format("[{0}] DTCClearingState", LoggingRules.VEHICLE_STATUS_DTC));
            stateContext.StateData.ProgrammingErrorReports.Add(new ProgrammingErrorReport(
                ProgrammingErrorSeverity.JobCritical, "An error occurred when clearing DTC."));
            // The state is switched before the observer is completed.
            stateContext.SetState(NextState);
            observer.OnCompleted();
        }

        protected override void OnCompletedSpecificAction(IResponse response, IObserver<IResponse> observer)
        {
            if (onCompleteAction != null)
            {
                onCompleteAction(response, observer);
            }
            else
            {
                base.OnCompletedSpecificAction(response, observer);
            }
        }

        private Action<IResponse, IObserver<IResponse>> onCompleteAction;
        private ProgressStatus dtcClearProgress;
    }
}
