using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.StateController;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates
{
    /// <summary>
    /// Template for scheduler-backed steps. Subclasses supply the request, the exception wrapping
    /// and the programming state. This class sends the request, filters responses and chooses the
    /// next flow state.
    /// </summary>
    internal abstract class StateBase : IState
    {
        /// <summary>
        /// The next state.
        /// </summary>
        public ProgrammingFlowState NextState;

        /// <summary>
        /// The state on cancel.
        /// </summary>
        public ProgrammingFlowState StateOnCancel;
        
        /// <summary>
        /// The state context.
        /// </summary>
        protected IProgrammingStateContext stateContext;

        /// <summary>
        /// The subscription.
        /// </summary>
        private IDisposable subscription;

        /// <summary>
        /// Creates the request.
        /// </summary>
        /// <returns>The request.</returns>
        protected abstract IRequest CreateRequest();

        /// <summary>
        /// Creates a specific exception for the stet.
        /// </summary>
        /// <param name="ex">The ex.</param>
        /// <returns>The specific Exception.</returns>
        protected abstract Exception ToOuterException(Exception ex);

        /// <summary>
        /// Gets the programming state.
        /// </summary>
        /// <returns>The programming state.</returns>
        public abstract ProgrammingState GetProgrammingState();

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Call back to determine if the state can be restored.
        /// </summary>
        /// <returns>True, if the state is restorable; False otherwise.</returns>
        public virtual bool IsRestorable()
        {
            return false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StateBase"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        internal StateBase(string name)
        {
            // Cancel is the default cancel state. Derived constructors run after this and may
            // overwrite it.
            StateOnCancel = ProgrammingFlowState.Cancel;
            Name = name;
        }

        /// <summary>
        /// Executes this instance.
        /// </summary>
        /// <param name="context">The State context.</param>
        /// <returns>An observable stream of change in internal <see cref="ProgrammingState"/>.</returns>
        public virtual IObservable<IResponse> Execute(IStateContext context)
        {
            return Observable.Create<IResponse>(
                observer =>
                    {
                        this.stateContext = context as IProgrammingStateContext;
                        if (stateContext == null)
                        {
                            observer.OnError(
                                new Exception(
                                    "IStateContext should be of type IProgrammingStateContext"));
                            return Disposable.Empty;
                        }

                        // Both the response subscription and the request go through the scheduler,
                        // so neither can work without it.
                        if (stateContext.Scheduler == null)
                        {
                            observer.OnError(new Exception("ActivityScheduler should not be null"));
                            return Disposable.Empty;
                        }

                        stateContext.Log.Trace($"[{LoggingRules.Information}] {Name}");
                        // Invalid input ends the step as completed, not failed, and no request is
                        // sent.
                        if (!IsStateInputValid())
                        {
                            ValidationFailedAction(observer);
                            return Disposable.Empty;
                        }

                        // The subscription is made before the request is executed, so responses
                        // raised while the request runs are not lost.
                        var request = CreateRequest();
                        SubscribeToObserveRequest(observer, request);

                        // The observable returned here is never subscribed to. Responses arrive
                        // only through the scheduler's own stream.
                        ExecuteRequest(request);
                        return this.subscription ?? Disposable.Empty;
                    });
        }

        /// <summary>
        /// Handles an action on next call specific for the state.
        /// </summary>
        /// <param name="response">The response.</param>
        protected virtual void OnNextSpecificAction(IResponse response)
        {
        }

        /// <summary>
        /// Returns the state in case of cancelling.
        /// </summary>
        /// <returns>The state on cancel based on the receiving parameter setting.</returns>
        protected virtual ProgrammingFlowState GetStateOnCancel()
        {
            return StateOnCancel;
        }

        /// <summary>
        /// Reports the progress.
        /// </summary>
        /// <param name="observer">The observer.</param>
        protected void ReportFullProgress(IObserver<IResponse> observer)
        {
            var programmingState = GetProgrammingState();
            observer.OnNext(new ProgressResponse(programmingState, 100));
        }

        /// <summary>
        /// Executes the request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>An observable stream of <see cref="IResponse"/>.</returns>
        public IObservable<IResponse> ExecuteRequest(IRequest request)
        {
            // If the scheduler is not IExecutable<IRequest, IResponse>, this returns null and no
            // request is sent.
            return (this.stateContext.Scheduler
                as IExecutable<IRequest, IResponse>)
                ?.ExecuteAsync(request, default(System.Threading.CancellationToken));
        }

        /// <summary>
        /// Subscribes to observe the request.
        /// </summary>
        /// <param name="observer">The observer.</param>
        /// <param name="request">The request.</param>
        private void SubscribeToObserveRequest(
            IObserver<IResponse> observer,
            IRequest request)
        {
            // The scheduler stream is shared with other requests, so OnNextHandler filters it by
            // correlation id. A completion from the scheduler is not handled here.
            subscription = this.stateContext.Scheduler.Subscribe(
                x =>
                    {
                        this.OnNextHandler(observer, x, request);
                    },
                x =>
                    {
                        this.OnErrorHandler(x, observer);
                    });
        }

        /// <summary>
        /// Called when [error handler].
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="observer">The observer.</param>
        protected virtual void OnErrorHandler(Exception x, IObserver<IResponse> observer)
        {
            // Progress 100 is sent before the error so listeners see the step end.
            this.ReportFullProgress(observer);
            this.stateContext.Log.Error($"Received error response from {this.Name} request: {x}");
            this.stateContext.Log.Trace($"[{LoggingRules.Error}] {this.Name} NOK");
            // The subscription is disposed before the context is notified, so no later responses
            // reach this step.
            Unsubscribe();
            // ToOuterException is called twice, so the context and the observer get two separate
            // wrapper instances of the same cause.
            this.stateContext.OnErrorAction(this.ToOuterException(x), this.GetStateOnCancel());
            observer.OnError(this.ToOuterException(x));
        }

        /// <summary>
        /// Handles a response.
        /// </summary>
        /// <param name="observer">The observer.</param>
        /// <param name="x">The x.</param>
        /// <param name="request">The request.</param>
        public void OnNextHandler(
            IObserver<IResponse> observer,
            IResponse x,
            IRequest request)
        {
            // Omit responses not intendeded for current observer
            if (!x.CorrelationId.Equals(request.CorrelationId))
            {
                // Only responses with this request's correlation id get past this check.
                return;
            }

            var errorResponse = x as ErrorResponse;
            if (errorResponse != null)
            {
                // Error, progress, warning and parameter-error responses are handled before the
                // identifier check. Only other types must also match the request identifier.
                this.ErrorResponseAction(observer, errorResponse);
                return;
            }

            var progressResponse = x as ProgressResponse;
            if (progressResponse != null)
            {
                observer.OnNext(progressResponse);
                return;
            }

            var warningResponse = x as WarningResponse;
            if (warningResponse != null)
            {
                // Warnings are logged at error level but still passed on, and they do not end the
                // step.
                stateContext.Log.Error($"Received warning response from {Name} request: {warningResponse.Error}");
                observer.OnNext(x);
                return;
            }

            var parameterErrorResponse = x as ParameterErrorResponse;
            if (parameterErrorResponse != null)
            {
                this.OnParameterError(observer, x, parameterErrorResponse);
                return;
            }

            if (!x.Identifier.Equals(request.Identifier))
            {
                return;
            }

            // The subclass hook runs for every matching response before the completed check, so
            // any NextState change it makes is in place when line 399 reads it.
            this.OnNextSpecificAction(x);
            if (x is CompletedResponse)
            {
                this.OnCompletedSpecificAction(x, observer);
            }
        }

        /// <summary>
        /// Called when [parameter error].
        /// </summary>
        /// <param name="observer">The observer.</param>
        /// <param name="response">The response.</param>
        /// <param name="parameterError">The parameter error.</param>
        protected virtual void OnParameterError(
            IObserver<IResponse> observer,
            IResponse response,
            ParameterErrorResponse parameterError)
        {
            // A parameter error is only logged and forwarded. The step keeps running.
            this.stateContext.Log.Warn("Received parameter error response from " + this.Name + " request: " + parameterError.ErrorCode);
            observer.OnNext(response);
        }

        /// <summary>
        /// State specific action on a received completed response.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <param name="observer">The observer.</param>
        protected virtual void OnCompletedSpecificAction(
            IResponse response,
            IObserver<IResponse> observer)
        {
            this.ReportFullProgress(observer);
            this.stateContext.Log.Trace(this.Name + " request completed.");
            stateContext.Log.Trace($"[{LoggingRules.Out}] {Name} OK");
            Unsubscribe();
            // The next state is set before OnCompletedAction and OnCompleted, so whatever reacts
            // to completion already sees the new state.
            this.stateContext.SetState(this.NextState);
            this.stateContext.OnCompletedAction();
            observer.OnCompleted();
        }

        /// <summary>
        /// Error response specific action.
        /// </summary>
        /// <param name="observer">The observer.</param>
        /// <param name="response">The response.</param>
        protected virtual void ErrorResponseAction(
            IObserver<IResponse> observer,
            ErrorResponse response)
        {
            this.OnErrorHandler(response.Error, observer);
        }

        /// <summary>
        /// State specific action in the case of input parameter validation fails.
        /// </summary>
        /// <param name="observer">The observer.</param>
        protected virtual void ValidationFailedAction(IObserver<IResponse> observer)
        {
            // This mirrors the completed path, but no request was ever sent.
            this.ReportFullProgress(observer);
            stateContext.Log.Info(string.Format(
                "State {0} is completed without execution due the empty input", Name));
            stateContext.Log.Trace($"[{LoggingRules.Out}] {Name} OK. State is completed without execution due the empty input");
            Unsubscribe();
            this.stateContext.SetState(this.NextState);
            this.stateContext.OnCompletedAction();
            observer.OnCompleted();
        }

        /// <summary>
        /// State specific input validation implementation.
        /// </summary>
        /// <returns>False if state (response) validation fails.</returns>
        protected virtual bool IsStateInputValid()
        {
            return true;
        }

        /// <summary>
        /// Unsubscribes this instance.
        /// </summary>
        public void Unsubscribe()
        {
            this.subscription?.Dispose();
        }
    }
}
