using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests;

namespace Torronix.Apis.ProductCommunication.Scheduler.Faults
{
    /// <summary>
    /// Reads the stored fault codes of the product through the activity scheduler.
    /// </summary>
    public class FaultReader
    {
        private readonly ISubject<IResponse> subject = new Subject<IResponse>();
        private readonly IActivityScheduler scheduler;
        private readonly ILog log;
        private readonly FaultReaderRequest request;

        /// <summary>
        /// Gets the response observable: progress, warnings and the faults read. It completes when
        /// the read has ended and ends with the error when the read fails.
        /// </summary>
        public IObservable<IResponse> Observable => subject.AsObservable();

        /// <summary>
        /// Initializes a new instance of the <see cref="FaultReader" /> class.
        /// </summary>
        /// <param name="scheduler">The scheduler.</param>
        /// <param name="log">The log.</param>
        /// <param name="nodeIds">The nodes to read the faults of; null or an empty list reads every node.</param>
        /// <param name="includeExtendedData">Whether the extended data of each fault is read too.</param>
        /// <param name="filter">The faults to read.</param>
        /// <exception cref="System.ArgumentNullException">
        /// scheduler
        /// or
        /// log
        /// </exception>
        public FaultReader(IActivityScheduler scheduler, ILog log, List<NodeId> nodeIds, bool includeExtendedData, FaultReaderFilter filter)
        {
            this.scheduler = scheduler ?? throw new ArgumentNullException(nameof(scheduler));
            this.log = log ?? throw new ArgumentNullException(nameof(log));
            request = new FaultReaderRequest(nodeIds ?? new List<NodeId>(), includeExtendedData, filter, log);
        }

        /// <summary>
        /// Sends the request to the scheduler; the outcome arrives through the observable.
        /// </summary>
        public void ExecuteAsync()
        {
            log.Trace("Entering");
            log.Trace($"[{LoggingRules.ActivityStarted}] FaultReader");

            scheduler.ResponsesOf(request, log, nameof(FaultReader)).Subscribe(subject);

            scheduler.ExecuteAsync(request);
            log.Trace("Leaving");
        }
    }
}
