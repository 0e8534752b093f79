/*
 * Merges several subscription proxies into one stream. The constructor subscribes to every proxy
 * at once and forwards their items into a single Subject that observers join through Subscribe.
 * Items sent before an observer joins are not replayed to it.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.SubscriptionProxies
{
    internal class CompositeMerger : ISubscriptionProxy
    {
        private readonly List<ISubscriptionProxy> mergers;
        private readonly Subject<IResponse> subject;

        public CompositeMerger(List<ISubscriptionProxy> mergers)
        {
            subject = new Subject<IResponse>();
            this.mergers = mergers;
            SubscribeMergers();
        }

        private void SubscribeMergers()
        {
            foreach (var merger in mergers)
            {
                // The first proxy to complete or fail ends the subject, and a Subject ignores
                // anything after that, so later items from the other proxies are dropped. The
                // subscriptions returned here are not kept.
                merger.Subscribe(
                    result => { subject.OnNext(result); },
                    error => { subject.OnError(error); },
                    () => { subject.OnCompleted(); }
                );
            }
        }

        public IDisposable Subscribe(IObserver<IResponse> observer)
        {
            return subject.Subscribe(observer);
        }
    }
}
