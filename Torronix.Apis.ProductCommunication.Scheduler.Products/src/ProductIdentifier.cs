using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ProductCommunication.Scheduler.Activity;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests;

namespace Torronix.Apis.ProductCommunication.Scheduler.Products
{
    /// <summary>
    /// Identifies the product on the vehicle: reads its nodes together with the chassis id they
    /// carry, through the activity scheduler.
    /// </summary>
    public class ProductIdentifier
    {
        private readonly ISubject<IEnumerable<Node>> subject = new Subject<IEnumerable<Node>>();
        private readonly IActivityScheduler scheduler;
        private readonly ILog log;
        private readonly ProductIdentifierRequest request;

        /// <summary>
        /// Gets the nodes read, in batches as the adapters report them; each node carries the
        /// product id read from it. It completes when the identification has ended and ends with
        /// the error when it fails.
        /// </summary>
        public IObservable<IEnumerable<Node>> Observable => subject.AsObservable();

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductIdentifier" /> class.
        /// </summary>
        /// <param name="scheduler">The scheduler.</param>
        /// <param name="log">The log.</param>
        /// <exception cref="System.ArgumentNullException">
        /// scheduler
        /// or
        /// log
        /// </exception>
        public ProductIdentifier(IActivityScheduler scheduler, ILog log)
        {
            this.scheduler = scheduler ?? throw new ArgumentNullException(nameof(scheduler));
            this.log = log ?? throw new ArgumentNullException(nameof(log));
            request = new ProductIdentifierRequest(new ProductIdentifierProperty(new NodePropertyMetadata(NodeProperties.Identify)), log);
        }

        /// <summary>
        /// Sends the request to the scheduler; the nodes arrive through the observable.
        /// </summary>
        public void ExecuteAsync()
        {
            log.Trace("Entering");
            log.Trace($"[{LoggingRules.ActivityStarted}] ProductIdentifier");

            scheduler.ResponsesOf(request, log, nameof(ProductIdentifier))
                .OfType<NodeReaderResponseBase>()
                .Select(nodeReaderResponse => nodeReaderResponse.NodeResults)
                .Subscribe(subject);

            scheduler.ExecuteAsync(request);
            log.Trace("Leaving");
        }
    }
}
