using System;
using System.Reactive.Linq;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity
{
    /// <summary>
    /// Follows one request through the stream of responses that the scheduler carries for all of them.
    /// </summary>
    public static class ActivitySchedulerResponses
    {
        /// <summary>
        /// The responses of <paramref name="request"/>: the warnings of any of its steps and the
        /// responses under its own identifier. The stream completes with the request's completed
        /// response and ends with the error of an error response; subscribe to it before the
        /// request is queued, so that none of its responses is missed.
        /// </summary>
        /// <param name="scheduler">The scheduler.</param>
        /// <param name="request">The request.</param>
        /// <param name="log">The log.</param>
        /// <param name="activity">The name of the activity, for the log.</param>
        /// <param name="timeout">The time the request may go without any response before the stream ends with a TimeoutException; none when null.</param>
        public static IObservable<IResponse> ResponsesOf(this IActivityScheduler scheduler, IRequest request, ILog log, string activity, TimeSpan? timeout = null)
        {
            return Observable.Create<IResponse>(observer =>
            {
                var responses = scheduler.Where(response => response.CorrelationId.Equals(request.CorrelationId));
                if (timeout.HasValue)
                {
                    responses = responses.Timeout(timeout.Value);
                }

                IDisposable subscription = null;
                subscription = responses.Subscribe(response =>
                {
                    switch (response)
                    {
                        case WarningResponse warning:
                            log.Warn($"{warning.Error}");
                            observer.OnNext(warning);
                            return;
                        case ErrorResponse error:
                            log.Error($"ErrorResponse: {error.Error}");
                            subscription?.Dispose();
                            observer.OnError(error.Error);
                            return;
                    }

                    // The steps that the request runs first (a node or bus type read) report under
                    // their own identifiers; only the request's own responses are passed on.
                    if (!response.Identifier.Equals(request.Identifier))
                    {
                        return;
                    }

                    if (response is CompletedResponse)
                    {
                        log.Trace($"{activity} OK");
                        subscription?.Dispose();
                        observer.OnCompleted();
                        return;
                    }

                    observer.OnNext(response);
                }, x =>
                {
                    log.Error($"Error in {activity}: {x}");
                    observer.OnError(x);
                });

                return subscription;
            });
        }
    }
}
