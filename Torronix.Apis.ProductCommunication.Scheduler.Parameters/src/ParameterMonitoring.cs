/*
 * Turns a validated monitoring operation into a request, sends it to the activity scheduler when
 * Start is called, and relays the scheduler's responses to subscribers of Observable. A
 * CancellationTokenSource is created per instance and handed to the request; Stop, an
 * ErrorResponse and a scheduler error all cancel it. Progress, warning, parameter error and
 * monitoring responses are passed on as values, a CompletedResponse completes the subject and an
 * ErrorResponse errors it. The handler does not filter by correlation or identifier, so any
 * response of those types that the scheduler emits is forwarded.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests;

namespace Torronix.Apis.ProductCommunication.Scheduler.Parameters
{
    /// <summary>
    /// ParameterMonitoring
    /// </summary>
    /// <seealso cref="IParameterMonitoring" />
    public class ParameterMonitoring : IParameterMonitoring
    {
        private readonly ISubject<IResponse> subject = new Subject<IResponse>();
        private readonly CancellationTokenSource stopObservable;
        private readonly ILog log;
        private readonly IActivityScheduler scheduler;
        private readonly IRequest parameterMonitoringRequest;

        /// <summary>
        /// Gets the response observable.
        /// </summary>
        public IObservable<IResponse> Observable => subject.AsObservable();

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterMonitoring" /> class.
        /// </summary>
        /// <param name="scheduler">The scheduler.</param>
        /// <param name="partnerId">The partner identifier.</param>
        /// <param name="log">The log.</param>
        /// <param name="parameterMonitoringOperation">The parameter monitoring operation.</param>
        /// <param name="id">The identifier.</param>
        /// <exception cref="System.ArgumentNullException">
        /// log
        /// or
        /// scheduler
        /// </exception>
        /// <exception cref="System.ArgumentException">parameterMonitoringOperation</exception>
        public ParameterMonitoring(IActivityScheduler scheduler, string partnerId, ILog log, IParameterMonitoringOperation parameterMonitoringOperation, Guid id = default(Guid))
        {
            this.log = log ?? throw new ArgumentNullException(nameof(log));
            this.scheduler = scheduler ?? throw new ArgumentNullException(nameof(scheduler));

            // A null operation and one whose IsValid returns false are both rejected with the same
            // ArgumentException, before any token source or request is created.
            if (parameterMonitoringOperation == null || !parameterMonitoringOperation.IsValid())
            {
                throw new ArgumentException(nameof(parameterMonitoringOperation));
            }
            stopObservable = new CancellationTokenSource();
            // The id is passed through unchanged, so a caller that omits it gets the default Guid
            // rather than a newly generated one.
            parameterMonitoringRequest = new ParameterMonitoringRequest(parameterMonitoringOperation, partnerId, id, log, stopObservable);
        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public void Start()
        {
            log.Trace("Entering");
            log.Trace($"[{LoggingRules.ServicesProperties}] RoutineWithMonitoring");
            // The variable is declared first so the handler can dispose its own subscription; the
            // null-conditional calls cover a terminal response that arrives before Subscribe has
            // returned and the assignment has run.
            IDisposable subscription = null;
            subscription = scheduler.Subscribe(x =>
            {
                // Cases are tested in order, so ParameterErrorResponse is caught before the
                // ErrorResponse case is reached; a response matching no case is dropped without
                // being logged.
                switch (x)
                {
                    case ProgressResponse p:
                        log.Trace($"[{LoggingRules.ExcelDebugger}] Percentage: {p.Progress}");
                        subject.OnNext(p);
                        break;
                    case WarningResponse _:
                    case ParameterErrorResponse _:
                    case ParameterMonitoringResponse _:
                        log.Trace("Response of type " + x.GetType().Name + " received");
                        subject.OnNext(x);
                        break;
                    case ErrorResponse errorResponse:
                        log.Error($"Error in RoutineWithMonitoring: {x}");
                        // The token is cancelled before the subject is errored, so the request's
                        // operation is told to stop before subscribers learn of the failure.
                        stopObservable.Cancel();
                        subject.OnError(errorResponse.Error);
                        subscription?.Dispose();
                        break;
                    case CompletedResponse _:
                        log.Trace($"[{LoggingRules.ServicesPropertiesOk}] RoutineWithMonitoring OK");
                        subject.OnCompleted();
                        subscription?.Dispose();
                        break;
                }
            }, x =>
            {
                // Unlike the ErrorResponse case, this path does not dispose the scheduler
                // subscription.
                log.Error($"Error in RoutineWithMonitoring: {x}");
                stopObservable.Cancel();
                subject.OnError(x);
            });

            (scheduler as IExecutable<IRequest, IResponse>)?.ExecuteAsync(parameterMonitoringRequest);
            log.Trace("Leaving");
        }

        /// <summary>
        /// Stops this instance.
        /// </summary>
        public void Stop()
        {
            log.Trace("Entering");
            log.Trace($"[{LoggingRules.ServicesProperties}] Stopping ParameterMonitoring");
            // Stop only cancels the shared token and does not complete the subject; subscribers
            // see an end only if the scheduler later sends a completed or error response. Calling
            // Stop before Start cancels the token before the request is ever sent.
            stopObservable.Cancel();
            log.Trace($"[{LoggingRules.ServicesPropertiesOk}] Stopping ParameterMonitoring OK");
            log.Trace("Leaving");
        }
    }
}
