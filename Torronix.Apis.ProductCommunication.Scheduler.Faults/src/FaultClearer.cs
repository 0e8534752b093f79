using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity;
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

            // The timeout ends the stream with a TimeoutException when no answer comes in time.
            scheduler.ResponsesOf(request, log, nameof(FaultClearer), TimeSpan.FromMilliseconds(timeout)).Subscribe(subject);

            scheduler.ExecuteAsync(request);
            log.Trace("Leaving");
        }
    }
}
