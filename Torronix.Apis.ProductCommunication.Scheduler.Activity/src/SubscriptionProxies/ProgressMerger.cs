/*
 * Turns each notification from a ProgressStatus into a ProgressResponse. The response carries the
 * status's action name, its progress as calculated at that moment, and the given correlation id.
 * The notification's own value is ignored. Only these progress values reach subscribers: errors
 * and completion from the status are not passed on, so the subject never ends.
 */
using System;
using System.Reactive.Subjects;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.SubscriptionProxies
{
    internal class ProgressMerger : ISubscriptionProxy
    {
        private readonly ILog log;

        private readonly Subject<IResponse> subject;

        public ProgressMerger(ProgressStatus progressStatus, Guid correlationId)
        {
            // Unlike the agent proxies, the subject exists before subscribing, so a notification
            // delivered during SubscribeProgressStatus is still published.
            subject = new Subject<IResponse>();
            SubscribeProgressStatus(progressStatus, correlationId);
        }

        public ProgressMerger(ProgressStatus progressStatus, Guid correlationId, ILog log) : this(progressStatus, correlationId)
        {
            this.log = log;
        }

        private void SubscribeProgressStatus(ProgressStatus progressStatus, Guid correlationId)
        {
            log?.Trace("SubscribeProgressStatus.");
            progressStatus.Subscribe(result =>
            {
                subject.OnNext(new ProgressResponse(progressStatus.ActionName, progressStatus.CalculateProgress())
                {
                    CorrelationId = correlationId
                });
            },
            error =>
            {
            },
            () =>
            {
            });
        }

        public IDisposable Subscribe(IObserver<IResponse> observer)
        {
            return subject.Subscribe(observer);
        }
    }
}
