/*
 * Turns an event-based architecture request into an observable of responses. ExecuteAsync first
 * attaches a handler to the request's AsyncOpCompleted event and then starts the request. A
 * completion that carries an error goes to OnError as a converted exception. A successful one goes
 * to OnNext as an ArchitectureDetectorResponse, followed by OnCompleted. These notifications go
 * through the AdapterBase members, and the caller receives this adapter's own stream filtered to
 * IResponse. Dispose releases the event subscription once, then the base.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.ApciPlus.Tools;

namespace Torronix.Apis.ProductCommunication.Adapter.Common
{
    internal sealed class ArchitectureDetectorAdapter : AdapterBase<IArchitectureDetectorAdapter>, IArchitectureDetectorAdapter
    {
        private bool alreadyDisposed;
        private IDisposable completedSubscription;
        private readonly ILog log;
        private IArchitectureRequest ArchitectureRequest { get; }
        internal ArchitectureDetectorAdapter(IArchitectureRequest architectureRequest, ISubject<IResponse> subject, ILog log) : base(subject)
        {
            ArchitectureRequest = architectureRequest;
            this.log = log ?? throw new ArgumentNullException(nameof(log));
        }

        public IObservable<IResponse> ExecuteAsync(System.Threading.CancellationToken cancelToken = default(System.Threading.CancellationToken),
                                                   System.Reactive.Concurrency.IScheduler subscribeOnScheduler = null)
        {
            log.Trace("Entering");
            // Dropping the subscription from an earlier call keeps repeated calls from stacking
            // handlers that would each report the same completion.
            completedSubscription?.Dispose();
            // The handler is attached before the request is started, so a completion raised during
            // ExecuteAsync itself is still observed.
            completedSubscription = Observable.FromEventPattern<ArchitectureRequestAsyncCompletedEvent, IArchitectureRequestAsyncCompletedArgs>(
                h => ArchitectureRequest.AsyncOpCompleted += h, h => ArchitectureRequest.AsyncOpCompleted -= h)
                      .Subscribe(x =>
                                 {
                                     if (x.EventArgs.Error != null)
                                     {
                                         log.Error($"Received error : {x.EventArgs.Error}");
                                         OnError(x.EventArgs.Error.GetExceptionFromApciError());
                                     }
                                     else
                                     {
                                         log.Trace("Operation completed");
                                         OnNext(new ArchitectureDetectorResponse(x.EventArgs.ArchitectureResults, log));
                                         // A successful completion therefore produces one response
                                         // followed by completion of the stream.
                                         OperationCompleted();
                                     }

                                     log.Trace($"[{LoggingRules.ExecutionCompleted}] {nameof(ArchitectureDetectorAdapter)}");
                                 }, x =>
                                    {
                                        // This branch handles a failure of the event stream itself
                                        // rather than an error reported in the event arguments.
                                        log.Error($"Received error event: {x}");
                                        OnError(x.GetExceptionFromApciError());
                                    });
            try
            {
                log.Trace($"[{LoggingRules.ExecutionStarted}] {nameof(ArchitectureDetectorAdapter)}");
                ArchitectureRequest.ExecuteAsync();
            }
            catch (Exception apciException)
            {
                // A failure while starting the request is not thrown to the caller; it is reported
                // through OnError on the returned stream.
                log.Warn($"Failed to execute Architecture Request: {apciException}");
                OnError(apciException.GetExceptionFromApciError());
            }

            return this.AsObservable().OfType<IResponse>();
        }

        private void OperationCompleted()
        {
            OnCompleted();
        }

        protected override void Dispose(bool isCallerDisposeMethod)
        {
            log.Trace("Entering");
            // The flag turns repeated Dispose calls into no-ops.
            if (alreadyDisposed)
            {
                return;
            }

            alreadyDisposed = true;
            completedSubscription?.Dispose();
            // Dispose base class objects
            base.Dispose(true);
            log.Trace("Leaving");
        }
    }
}
