/*
 * Reads transferable parameters from every node in the state data and merges each node's results
 * into TransferableParameters. An empty node list fails validation, and the state then completes
 * without sending a request. A parameter error or an error response is wrapped and passed to the
 * observer. Only a CompletedResponse finishes the state normally, through the same completion
 * steps used for empty input.
 */
using System;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using System.Linq;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.Exceptions;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates
{
    internal class ReadTransferableParametersState : StateBase
    {
        /// <summary>
        /// The shared ParameterProperties.Value instance. Both this request and the replace
        /// variant's request wrap it in their metadata.
        /// </summary>
        protected readonly ParameterProperties paramProperties = ParameterProperties.Value;
        public ReadTransferableParametersState() : base("ReadTransferableState")
        {
            NextState = ProgrammingFlowState.TransferableParameters;
        }

        protected override IRequest CreateRequest()
        {
            var filteredNodes = stateContext.StateData.Nodes;
            return new TransferableParameterReaderRequest(
                new ParameterReaderPropertyMetadata(paramProperties),
                stateContext.StateData.PartnerId, stateContext.Identifier, new ProgressStatus(GetProgrammingState()), filteredNodes,
                stateContext.Log);
        }

        protected override Exception ToOuterException(Exception ex)
        {
            return new ReadTransferableParametersException("An error occurred when reading transferable parameters.", ex);
        }

        public override ProgrammingState GetProgrammingState()
        {
            return ProgrammingState.ReadingTransferableParameters;
        }

        protected override bool IsStateInputValid()
        {
            // If Nodes is empty, validation fails. ValidationFailedAction then completes the state
            // instead of raising an error.
            return stateContext.StateData.Nodes.Any();
        }

        protected override void OnParameterError(IObserver<IResponse> observer, IResponse response, ParameterErrorResponse error)
        {
            stateContext.Log.Error($"Received error for parameter: {error.ErrorCode} with error: {error.ParameterError}");
            // The observer receives the wrapped error. Unlike ErrorResponseAction, this path does
            // not unsubscribe.
            observer.OnError(ToOuterException(error.ParameterError));
        }

        protected override void OnNextSpecificAction(IResponse response)
        {
            // A response with a null ParameterResults is ignored and leaves TransferableParameters
            // as it is.
            if (!(response is ParameterReaderNodeResponseBase nodeResponse) || nodeResponse.ParameterResults == null)
                return;

            var receivedTransferableParameters = nodeResponse.ParameterResults;

            // Results are merged by parameter code. If the stored list is P1, P2 and the response
            // holds P2, P3, the result is P1, P2, P3, and the stored P2 is kept.
            if (stateContext.StateData.TransferableParameters.ContainsKey(nodeResponse.Node))
            {
                foreach (var parameter in receivedTransferableParameters)
                {
                    if (!stateContext.StateData.TransferableParameters[nodeResponse.Node].Any(p =>
                        p.ParameterCode == parameter.ParameterCode))
                    {
                        stateContext.StateData.TransferableParameters[nodeResponse.Node].Add(parameter);
                    }
                }
            }
            else
            {
                // The first response for a node stores a new list, so later merges can add to it.
                stateContext.StateData.TransferableParameters.Add(nodeResponse.Node, receivedTransferableParameters.ToList());
            }
            stateContext.Log.Trace($"Received parameter(s) in {Name}: [{String.Join(",", receivedTransferableParameters.Select(x => x.ParameterCode))}]");
        }

        protected override void ErrorResponseAction(IObserver<IResponse> observer, ErrorResponse response)
        {
            Unsubscribe();
            stateContext.Log.Error($"Received error response from: {response.Error}");
            stateContext.Log.Trace($"[{LoggingRules.FlowEndsWithErrorResponse}] {Name} NOK");
            observer.OnError(ToOuterException(response.Error));
        }

        protected override void OnCompletedSpecificAction(IResponse response, IObserver<IResponse> observer)
        {
            // Other completion responses are ignored, and the state stays open.
            if (!(response is CompletedResponse))
                return;
            CompleteState(observer);
        }

        protected override void ValidationFailedAction(IObserver<IResponse> observer)
        {
            stateContext.Log.Warn("State is completed without execution due the empty input");
            CompleteState(observer);
        }

        /// <summary>
        /// Used both after a CompletedResponse and when validation fails, so the empty-input case
        /// reports full progress and completes like a normal run.
        /// </summary>
        private void CompleteState(IObserver<IResponse> observer)
        {
            ReportFullProgress(observer);
            Unsubscribe();
            stateContext.OnCompletedAction();
            stateContext.Log.Trace($"[{LoggingRules.FlowEndsWithErrorResponse}] {Name} OK");
            observer.OnCompleted();
        }

    }
}
