using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests;

namespace Torronix.Apis.ProductCommunication.Scheduler.Faults
{
    /// <summary>
    /// Clears the stored fault codes of the product through the activity scheduler.
    /// </summary>
    public class FaultClearer
    {
        private readonly ISubject<IResponse> subject = new Subject<IResponse>();
        private readonly IActivityScheduler scheduler;
        private readonly ILog log;
        private readonly FaultClearanceRequest request;
        private readonly int timeout;
        private IDisposable subscription;

        /// <summary>
        /// Gets the response observable. It completes when the faults have been cleared and ends
        /// with the error when the clearance fails or times out.
        /// </summary>
        public IObservable<IResponse> Observable => subject.AsObservable();

        /// <summary>
        /// Initializes a new instance of the <see cref="FaultClearer" /> class.
        /// </summary>
        /// <param name="scheduler">The scheduler.</param>
        /// <param name="log">The log.</param>
        /// <param name="nodeIds">The nodes to clear the faults of; an empty list clears the whole vehicle.</param>
        /// <param name="timeout">The time in milliseconds the clearance may go without an answer before it fails.</param>
        /// <exception cref="System.ArgumentNullException">
        /// scheduler
        /// or
        /// log
        /// </exception>
        public FaultClearer(IActivityScheduler scheduler, ILog log, List<NodeId> nodeIds, int timeout)
        {
            this.scheduler = scheduler ?? throw new ArgumentNullException(nameof(scheduler));
            this.log = log ?? throw new ArgumentNullException(nameof(log));
            this.timeout = timeout;
            request = new FaultClearanceRequest(nodeIds, log);
        }

        /// <summary>
        /// Sends the request to the scheduler; the outcome arrives through the observable.
        /// </summary>
        public void ExecuteAsync()
        {
            log.Trace("Entering");
            log.Trace($"[{LoggingRules.ActivityStarted}] FaultClearer");

            // The scheduler streams the responses of every request, so only this request's are
            // taken; subscribing before the request is queued misses none of them. The timeout
            // ends the stream with a TimeoutException when no answer comes in time.
            subscription = scheduler
                .Where(response => response.CorrelationId.Equals(request.CorrelationId))
                .Timeout(TimeSpan.FromMilliseconds(timeout))
                .Subscribe(response =>
                {
                    switch (response)
                    {
                        case WarningResponse warning:
                            log.Warn($"{warning.Error}");
                            subject.OnNext(warning);
                            return;
                        case ErrorResponse error:
                            log.Error($"ErrorResponse: {error.Error}");
                            subscription?.Dispose();
                            subject.OnError(error.Error);
                            return;
                    }

                    // The bus type read of the request reports under its own identifier; only the
                    // clearance's responses are passed on.
                    if (!response.Identifier.Equals(request.Identifier))
                    {
                        return;
                    }

                    if (response is CompletedResponse)
                    {
                        log.Trace("FaultClearer OK");
                        subscription?.Dispose();
                        subject.OnCompleted();
                        return;
                    }

                    subject.OnNext(response);
                }, x =>
                {
                    log.Error($"Error in {nameof(FaultClearer)}: {x}");
                    subject.OnError(x);
                });

            scheduler.ExecuteAsync(request);
            log.Trace("Leaving");
        }
    }
}
