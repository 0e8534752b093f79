/*
 * Forwards every result, error and completion from an activity agent unchanged to the observers of
 * its own subject, with no filtering or tracking.
 */
using System;
using System.Reactive.Subjects;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.SubscriptionProxies
{
    internal class SubscriptionProxy : ISubscriptionProxy
    {
        private readonly Subject<IResponse> subject;

        public SubscriptionProxy(IActivityAgent activityAgent)
        {
            activityAgent.Subscribe(
                result =>
                {
                    subject.OnNext(result);
                },
                error =>
                {
                    subject.OnError(error);
                },
                () =>
                {
                    subject.OnCompleted();
                });

            // Assigned after subscribing; the callbacks read the field when invoked, so they reach
            // this subject for notifications delivered after the constructor returns.
            this.subject = new Subject<IResponse>();
        }

        public IDisposable Subscribe(IObserver<IResponse> observer)
        {
            return subject.Subscribe(observer);
        }
    }
}
