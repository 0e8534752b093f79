/*
 * Reconnects to the product without an architecture request, then checks that the same product
 * answers. It does this by reading the serial number of the node with the lowest id and comparing
 * its main hardware module with the one in the product model. Execute checks the context,
 * reconnects, subscribes to the scheduler's response stream and then sends a forced
 * NodeReaderRequest. OnResponseAction keeps only responses to that request, checks the serial
 * number and completes on CompletedResponse. Each failure path after the context checks goes
 * through ErrorResponseAction, which sets the flow to AbortFailed, logs, disposes the subscription
 * and ends the observable with a wrapped error.
 */
namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Linq;
    using Activity.Requests;
    using Activity.StateController;
    using Adapter.Common.Exceptions;
    using Domain.Products;
    using Infrastructure.Messages.Common;
    using Infrastructure.Messages.Common.Filters;
    using Infrastructure.Messages.Common.Properties;
    using Infrastructure.Messages.Interfaces;
    using Logging;

    /// <summary>
    /// State for reconnecting to the product and validating that the same node answers
    /// </summary>
    internal class ReconnectWithValidationState : IState
    {
        /// <summary>
        /// Event subscription
        /// </summary>
        private IDisposable subscription;

        /// <summary>
        /// PPData
        /// </summary>
        private IProgrammingStateContext stateContext;

        /// <summary>
        /// NextState property. A state returned when the Execute method has emitted all results.
        /// </summary>
        private readonly ProgrammingFlowState nextState;

        /// <summary>
        /// Gets the name of ReconnectWithValidationState
        /// </summary>
        public string Name => "ReconnectWithValidationState";

        /// <inheritdoc/>
        public bool IsRestorable()
        {
            return false;
        }

        /// <inheritdoc/>
        public ProgrammingState GetProgrammingState()
        {
            return ProgrammingState.ReconnectWithValidationState;
        }

        public ReconnectWithValidationState(ProgrammingFlowState nextState)
        {
            this.nextState = nextState;
        }

        /// <inheritdoc />
        public IObservable<IResponse> Execute(IStateContext context)
        {
            // The async body runs once per subscription, and each run overwrites the stateContext
            // and subscription fields.
            return Observable.Create<IResponse>(async observer =>
            {
                stateContext = context as IProgrammingStateContext;

                // These two failures are emitted directly rather than through ErrorResponseAction.
                // The first leaves no context to log to, and neither sets AbortFailed on the
                // context.
                if (stateContext == null)
                {
                    observer.OnError(new Exception("IStateContext should be of type IProgrammingStateContext"));
                    return;
                }

                if (stateContext.Scheduler == null)
                {
                    observer.OnError(new Exception("ActivityScheduler should not be null"));
                    return;
                }

                stateContext.Log.Trace($"[{LoggingRules.StateContext}] {Name}");
                // Set before reconnecting, so it is recorded even if the reconnect throws.
                stateContext.StateData.CurrentState = nextState;

                try
                {
                    // A reconnect failure is caught below and reported as an AbortFailed error.
                    await stateContext.Scheduler.ReconnectWithoutArchitectureRequest();

                    // Ordering by NodeId.Id makes the choice fixed: nodes with ids 5, 2 and 9 give
                    // node 2. A product with no nodes yields null.
                    var nodeToReadOut = stateContext.Product.Nodes.OrderBy(node => node.NodeId.Id).FirstOrDefault();
                    if (nodeToReadOut == null)
                    {
                        throw new AdapterConnectionException("Unable to verify reconnect. No node was found for read validation.");
                    }

                    var request = new NodeReaderRequest(new NodePropertyMetadata(NodeProperties.SerialNumber),
                        new NodeFilterMetadata<List<NodeId>>(new List<NodeId>() { nodeToReadOut.NodeId }),
                        stateContext.Identifier, stateContext.Log, forcedReadOut: true);

                    // Subscribing before ExecuteAsync lets responses produced while the request
                    // runs reach the handler.
                    subscription = stateContext.Scheduler.Subscribe(
                        response => { OnResponseAction(response, request, nodeToReadOut, observer); },
                        error => { ErrorResponseAction(observer, error); });

                    await stateContext.Scheduler.ExecuteAsync(request).GetAwaiter();
                }
                catch (Exception ex)
                {
                    ErrorResponseAction(observer, ex);
                }
            });
        }

        /// <summary>
        /// Handles a response and verifies the main hardware serial number of the read node
        /// </summary>
        private void OnResponseAction(IResponse x, NodeReaderRequest request, Node nodeToReadOut, IObserver<IResponse> observer)
        {
            // The scheduler stream carries responses to other requests, so anything without this
            // request's correlation id is dropped.
            if (!x.CorrelationId.Equals(request.CorrelationId))
            {
                return;
            }

            // This check comes before the identifier check, so an error response with a matching
            // correlation id fails the state even if its identifier differs.
            if (x is ErrorResponse errorResponse)
            {
                ErrorResponseAction(observer, errorResponse.Error);
                return;
            }

            if (!x.Identifier.Equals(request.Identifier))
            {
                return;
            }

            // Only a reader response that contains the chosen node is checked. Any other response
            // with matching ids moves on to the completion check.
            if (x is NodeReaderResponseBase nodeResponse && nodeResponse.NodeResults.Any(node => node.NodeId.Equals(nodeToReadOut.NodeId)))
            {
                try
                {
                    // First throws when a node has no hardware module, and the cast throws when
                    // the module is not a HardwareModule. Both are caught below and reported as a
                    // verification failure with the exception message.
                    var actualModule = (HardwareModule)nodeResponse.NodeResults
                        .FirstOrDefault(node => node.NodeId.Equals(nodeToReadOut.NodeId))
                        .GetModulesByType(new[] { ModuleType.Hardware })
                        .First();
                    var expectedModule = (HardwareModule)nodeToReadOut.GetModulesByType(new[] { ModuleType.Hardware }).First();

                    // For example, an actual SN of 123 and an expected SN of 456 fail the
                    // reconnect with both values in the message.
                    if (actualModule.SerialNumber != expectedModule.SerialNumber)
                    {
                        ErrorResponseAction(observer, new AdapterConnectionException($"Reconnect verification failed. Actual Main HW SN:{actualModule.SerialNumber}. Expected SN:{expectedModule.SerialNumber}"));
                    }
                }
                catch (Exception ex)
                {
                    ErrorResponseAction(observer, new AdapterConnectionException($"Reconnect verification failed: {ex.Message}"));
                }
            }

            // Completion is checked after the serial check, so a completed response without node
            // results simply ends the state.
            if (x is CompletedResponse)
            {
                OnCompletedSpecificAction(x, observer);
            }
        }

        /// <summary>
        /// Handles an error response
        /// </summary>
        private void ErrorResponseAction(IObserver<IResponse> observer, Exception error)
        {
            // Sets the programming flow to AbortFailed before the observer is given the error.
            stateContext.OnErrorAction(error, ProgrammingFlowState.AbortFailed);

            stateContext.Log.Error($"Unable to reconnect to vehicle. {Name} request: {error}");
            stateContext.Log.Trace($"[{LoggingRules.Out}] {Name} NOK");

            // The subscription is disposed first, so no further scheduler responses reach this
            // state.
            Unsubscribe();
            observer.OnError(ToOuterException(error));
        }

        /// <summary>
        /// Handles a completed response
        /// </summary>
        private void OnCompletedSpecificAction(IResponse x, IObserver<IResponse> observer)
        {
            stateContext.Log.Trace($"{Name} request completed.");
            stateContext.Log.Trace($"[{LoggingRules.Out}] {Name} OK");

            Unsubscribe();
            observer.OnCompleted();
        }

        /// <summary>
        /// Wraps an exception in a ReconnectWithValidationException
        /// </summary>
        protected Exception ToOuterException(Exception ex)
        {
            // The message is fixed and the cause is kept as the inner exception.
            return new Exceptions.ReconnectWithValidationException("Unable to verify reconnect.", ex);
        }

        /// <inheritdoc />
        public void Unsubscribe()
        {
            subscription?.Dispose();
        }
    }
}
