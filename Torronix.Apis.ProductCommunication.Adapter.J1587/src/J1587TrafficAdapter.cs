/*
 * Wraps a J1587 bus traffic request as an observable adapter. ExecuteAsync attaches handlers to
 * the request's progress and completion events, starts the request, and returns the adapter itself
 * as the response stream. Progress events only feed the shared ProgressStatus and the trace log.
 * The completion event either ends the stream with a translated APCI error, or emits one
 * J1587TrafficResponse built from the per-MID message counts and the bus-quiet flag and then
 * completes. Dispose detaches both handlers once and then disposes the base.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.SAEJ1587;
using Torronix.ApciPlus.ApciWrapper;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.TrafficRequest;
using Protocols = Torronix.Apis.Domain.Products.Protocols;

namespace Torronix.Apis.ProductCommunication.Adapter.J1587
{
    /// <summary>
    /// The response subject comes from the caller and is handed to AdapterBase, unlike the fault
    /// clearance adapter, which creates its own.
    /// </summary>
    internal sealed class J1587TrafficAdapter : AdapterBase<ITrafficAdapter>, ITrafficAdapter
    {
        private readonly ILog log;
        /// <summary>
        /// Guards Dispose so the handlers and the base are released at most once.
        /// </summary>
        private bool alreadyDisposed;
        private IDisposable progressSubscription;
        private IDisposable completedSubscription;

        public Protocols Protocol => Protocols.J1587;

        private ITrafficRequest Request { get; }

        internal J1587TrafficAdapter(ILog log, 
            ITrafficRequest request, 
            ISubject<IResponse> subject, 
            ProgressStatus progress)  : base(subject, progress)
        {
            this.log = log;
            Request = request;
        }

        public IObservable<IResponse> ExecuteAsync(
            CancellationToken cancelToken = new CancellationToken(),
            IScheduler subscribeOnScheduler = null)
        {
            log.Trace("Entering");

            // Handlers must be in place before the request starts, so that a completion raised
            // during Request.ExecuteAsync is still observed.
            SetupSubscriptions();

            // The password is assigned before the request is started, so it is in place when the
            // request runs.
            Apci.ApciPassword = ApciKeys.ApciPassword;

            try
            {
                log.Trace($"[{LoggingRules.ApciExecution}] J1587TrafficAdapter");
                // A throw while starting is translated by GetExceptionFromApciError and pushed
                // through OnError, so callers see start failures on the returned observable rather
                // than as an exception from this method.
                Request.ExecuteAsync();
            }
            catch (Exception e)
            {
                log.Error($"Failed to execute J1587TrafficAdapter request {e}");
                OnError(e.GetExceptionFromApciError());
            }

            log.Trace("Leaving");
            // The subscriber receives either one traffic response followed by completion, or an
            // error.
            return this.AsObservable().OfType<IResponse>();
        }

        /// <summary>
        /// Each call attaches a fresh pair of handlers to Request. The subscriptions are kept,
        /// and any previous pair is detached first, so a second ExecuteAsync does not add a second set.
        /// </summary>
        private void SetupSubscriptions()
        {
            progressSubscription?.Dispose();
            completedSubscription?.Dispose();

            progressSubscription = Observable.FromEventPattern<TrafficRequestProgressChangedEvent, ITrafficRequestProgressChangedArgs>(
              h => Request.ProgressChanged += h,
              h => Request.ProgressChanged -= h)
              .Subscribe(
              x =>
              {
                  // Progress only updates ProgressStatus and is never emitted as a response.
                  if (ProgressStatus.UpdateProgress(x.EventArgs.ProgressPercentage))
                  {
                      log.Trace(
                          $"[{LoggingRules.ApciProgress}] Percentage: {x.EventArgs.ProgressPercentage}");
                  }
              },
              e =>
              {
                  log.Error($"Recieved error event. {e}");
                  // Errors from the event stream itself are forwarded without APCI translation.
                  OnError(e);
              });

            completedSubscription = Observable.FromEventPattern<TrafficRequestAsyncCompletedEvent, ITrafficRequestAsyncCompletedArgs>(
                h => Request.AsyncOpCompleted += h,
                h => Request.AsyncOpCompleted -= h)
                .Subscribe(
                    x =>
                    {
                        // A non-null Error ends the stream with OnError and no response is
                        // emitted.
                        if (x.EventArgs.Error != null)
                        {
                            log.Error("Apci returned error on completed event");
                            log.Trace($"[{LoggingRules.ApciEvents}] J1587TrafficAdapter");
                            OnError(x.EventArgs.Error.GetExceptionFromApciError());
                            return;
                        }

                        log.Trace($"[{LoggingRules.ApciEvents}] J1587TrafficAdapter");
                        var response = 
                            new J1587TrafficResponse(
                                x.EventArgs.TrafficRequestResults.MidsWithMessageCount, 
                                x.EventArgs.TrafficRequestResults.BusQuiet);

                        // OnNext must come before OnCompleted, because an Rx subject delivers
                        // nothing after completion.
                        OnNext(response);
                        OnCompleted();
                    },
                    e =>
                    {
                        log.Error($"Failed to changed broadcast on node, {e}");
                        OnError(e);
                    });
        }

        /// <summary>
        /// Whatever isCallerDisposeMethod is, both subscriptions are disposed and the base is
        /// passed true.
        /// </summary>
        protected override void Dispose(bool isCallerDisposeMethod)
        {
            log.Trace("Entering");

            if (alreadyDisposed)
            {
                return;
            }

            // The flag is set before anything is released, so a second call returns at once.
            alreadyDisposed = true;

            // dispose any needed managed resources
            progressSubscription?.Dispose();
            completedSubscription?.Dispose();
            base.Dispose(true);
 
            log.Trace("Leaving");
        }
    }
}
