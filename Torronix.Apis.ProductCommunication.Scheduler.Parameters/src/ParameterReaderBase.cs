/*
 * Runs one parameter read through the activity scheduler and republishes the matching responses on
 * Observable. ExecuteAsync first calls SetRequestIdentifier so that a subclass fills CorrelationId
 * and IdentifierId. It then subscribes to the scheduler and only after that calls RunRequest, so
 * no response produced by the request is missed. Responses with another correlation id are
 * ignored. Warnings and errors need only the correlation id to match, while progress, read
 * results, completion and any other type must also carry the request's identifier.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;

namespace Torronix.Apis.ProductCommunication.Scheduler.Parameters
{
    /// <summary>
    /// ParameterReaderBase
    /// </summary>
    public abstract class ParameterReaderBase
    {
        private readonly ISubject<IResponse> subject = new Subject<IResponse>();
        private readonly IActivityScheduler scheduler;
        private readonly ILog log;

        /// <summary>
        /// Gets or sets the correlation identifier.
        /// </summary>
        public Guid CorrelationId { get; set; }

        /// <summary>
        /// Gets or sets the identifier identifier.
        /// </summary>
        public Guid IdentifierId { get; set; }

        /// <summary>
        /// Gets the response observable.
        /// </summary>
        public IObservable<IResponse> Observable => subject.AsObservable();

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterReaderBase" /> class.
        /// </summary>
        /// <param name="scheduler">The scheduler.</param>
        /// <param name="log">The log.</param>
        /// <exception cref="System.ArgumentNullException">
        /// scheduler
        /// or
        /// log
        /// </exception>
        protected ParameterReaderBase(IActivityScheduler scheduler, ILog log)
        {
            // Both checks run before the subclass constructor body, so a subclass can rely on the
            // scheduler and log being set.
            this.scheduler = scheduler ?? throw new ArgumentNullException(nameof(scheduler));
            this.log = log ?? throw new ArgumentNullException(nameof(log));

        }

        /// <summary>
        /// Sets the request identifier.
        /// </summary>
        protected abstract void SetRequestIdentifier();

        /// <summary>
        /// Runs the request.
        /// </summary>
        /// <param name="scheduler">The scheduler.</param>
        protected abstract void RunRequest(IActivityScheduler scheduler);

        /// <summary>
        /// Executes the asynchronous.
        /// </summary>
        public void ExecuteAsync()
        {
            log.Trace("Entering");
            log.Trace($"[{LoggingRules.ServicesProperties}] ParameterReader");
            // This must come before the subscription, because the filters below compare against
            // these two properties; without it they would hold their unset defaults and matching
            // responses would be dropped.
            SetRequestIdentifier();

            IDisposable subscription = null;
            subscription = scheduler.Subscribe(response =>
            {
                // Several readers can share one scheduler, so responses from other requests are
                // discarded here.
                if (!response.CorrelationId.Equals(CorrelationId))
                {
                    return;
                }

                // Warnings and errors are handled before the identifier check, so they reach
                // subscribers even when their Identifier differs from IdentifierId.
                switch (response)
                {
                    case WarningResponse warning:
                        log.Warn($"{warning.Error}");
                        subject.OnNext(warning);
                        return;
                    case ErrorResponse error:
                        log.Error($"ErrorResponse: {error.Error}");
                        // An ErrorResponse ends the stream with its Error, and the scheduler
                        // subscription is released so nothing more is forwarded.
                        subject.OnError(error.Error);
                        subscription?.Dispose();
                        return;
                }

                // A response with the right correlation id but a different identifier, other than
                // a warning or error, is dropped silently.
                if (response.Identifier.Equals(IdentifierId))
                {
                    switch (response)
                    {
                        case ProgressResponse p:
                            log.Trace($"[{LoggingRules.ExcelDebugger}] Percentage: {p.Progress}");
                            subject.OnNext(p);
                            break;
                        case ParameterReaderResponseBase r:
                            // For example, a result whose ParameterResults hold codes A and B logs
                            // "[A, B]"; the result object itself is forwarded unchanged.
                            log.Debug($"[{LoggingRules.ExcelDebugger}] Received Parameter(s): " +
                                      $"[{string.Join(", ", r.ParameterResults.Select(p => p.ParameterCode))}]");
                            subject.OnNext(r);
                            break;
                        case CompletedResponse _:
                            log.Trace($"[{LoggingRules.ServicesPropertiesOk}] ParameterReader OK");
                            subject.OnCompleted();
                            subscription?.Dispose();
                            break;
                        // Any other response type for this request is passed on as a value rather
                        // than being dropped.
                        default:
                            log.Trace("OnNext of type " + response.GetType().Name + " is sent.");
                            subject.OnNext(response);
                            break;
                    }
                }
            }, x =>
            {
                // A scheduler-level error errors the subject without any correlation check and,
                // unlike ErrorResponse, leaves the scheduler subscription in place.
                log.Error($"Error in {nameof(ParameterReader)}: {x}");
                subject.OnError(x);
            });

            // The request is handed to the subclass only after the subscription exists.
            RunRequest(scheduler);
            log.Trace("Leaving");
        }
    }
}
