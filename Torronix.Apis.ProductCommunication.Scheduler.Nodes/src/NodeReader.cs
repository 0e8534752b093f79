using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Filters;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ProductCommunication.Scheduler.Activity;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests;

namespace Torronix.Apis.ProductCommunication.Scheduler.Nodes
{
    /// <summary>
    /// Reads the nodes (control units) of the product through the activity scheduler.
    /// </summary>
    public class NodeReader
    {
        private readonly ISubject<IEnumerable<Node>> subject = new Subject<IEnumerable<Node>>();
        private readonly IActivityScheduler scheduler;
        private readonly ILog log;
        private readonly NodeReaderRequest request;

        /// <summary>
        /// Gets the nodes read, in batches as the adapters report them. It completes when the read
        /// has ended and ends with the error when the read fails.
        /// </summary>
        public IObservable<IEnumerable<Node>> Observable => subject.AsObservable();

        /// <summary>
        /// Initializes a new instance of the <see cref="NodeReader" /> class.
        /// </summary>
        /// <param name="scheduler">The scheduler.</param>
        /// <param name="log">The log.</param>
        /// <param name="nodeIds">The nodes to read; an empty list reads every node of the product.</param>
        /// <param name="nodeProperties">The information to read of each node.</param>
        /// <exception cref="System.ArgumentNullException">
        /// scheduler
        /// or
        /// log
        /// </exception>
        public NodeReader(IActivityScheduler scheduler, ILog log, List<NodeId> nodeIds, NodeProperties nodeProperties)
        {
            this.scheduler = scheduler ?? throw new ArgumentNullException(nameof(scheduler));
            this.log = log ?? throw new ArgumentNullException(nameof(log));
            request = new NodeReaderRequest(new NodePropertyMetadata(nodeProperties), new NodeFilterMetadata<List<NodeId>>(nodeIds), log);
        }

        /// <summary>
        /// Sends the request to the scheduler; the nodes arrive through the observable.
        /// </summary>
        public void ExecuteAsync()
        {
            log.Trace("Entering");
            log.Trace($"[{LoggingRules.ActivityStarted}] NodeReader");

            scheduler.ResponsesOf(request, log, nameof(NodeReader))
                .OfType<NodeReaderResponseBase>()
                .Select(nodeReaderResponse => nodeReaderResponse.NodeResults)
                .Subscribe(subject);

            scheduler.ExecuteAsync(request);
            log.Trace("Leaving");
        }
    }
}
