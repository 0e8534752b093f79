using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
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
        private IDisposable subscription;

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

            // The scheduler streams the responses of every request, so only this request's are
            // taken; subscribing before the request is queued misses none of them.
            subscription = scheduler.Where(response => response.CorrelationId.Equals(request.CorrelationId)).Subscribe(response =>
            {
                switch (response)
                {
                    case WarningResponse warning:
                        log.Warn($"{warning.Error}");
                        return;
                    case ErrorResponse error:
                        log.Error($"ErrorResponse: {error.Error}");
                        subscription?.Dispose();
                        subject.OnError(error.Error);
                        return;
                }

                if (!response.Identifier.Equals(request.Identifier))
                {
                    return;
                }

                switch (response)
                {
                    case NodeReaderResponseBase nodeReaderResponse:
                        subject.OnNext(nodeReaderResponse.NodeResults);
                        break;
                    case CompletedResponse _:
                        log.Trace("ProductIdentifier OK");
                        subscription?.Dispose();
                        subject.OnCompleted();
                        break;
                }
            }, x =>
            {
                log.Error($"Error in {nameof(ProductIdentifier)}: {x}");
                subject.OnError(x);
            });

            scheduler.ExecuteAsync(request);
            log.Trace("Leaving");
        }
    }
}
