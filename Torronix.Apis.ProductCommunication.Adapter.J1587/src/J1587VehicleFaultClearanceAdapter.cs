/*
 * Wraps a J1587 vehicle fault clearing request as an observable adapter that reports only success
 * or failure and emits no response value. ExecuteAsync attaches progress and completion handlers
 * to the request, starts it, and returns the adapter as the observable. Progress events update the
 * shared ProgressStatus. The completion event detaches both handlers and then ends the stream,
 * with OnCompleted on success or with OnError carrying the translated APCI error. Each instance
 * creates its own response subject and stores the identifier and correlation id it is given.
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
using Torronix.ApciPlus.ApciWrapper;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.Fault;
using Protocols = Torronix.Apis.Domain.Products.Protocols;

namespace Torronix.Apis.ProductCommunication.Adapter.J1587
{
    internal class J1587VehicleFaultClearanceAdapter : AdapterBase<IVehicleFaultClearAdapter>, IVehicleFaultClearAdapter
    {
        private readonly ILog log;
        private IDisposable progressSubscription;
        private IDisposable completedSubscription;

        public Protocols Protocol => Protocols.J1587;

        private IVehicleFaultClearing VehicleFaultClearingRequest { get; }

        /// <summary>
        /// Because the constructor creates a new Subject, every adapter instance has a separate
        /// stream that no other adapter can push into.
        /// </summary>
        internal J1587VehicleFaultClearanceAdapter(ILog log,
            IVehicleFaultClearing request, 
            Guid identifier,
            Guid correlationId,
            ProgressStatus progress) : base(new Subject<IResponse>(), progress)
        {
            this.log = log;
            Identifier = identifier;
            CorrelationId = correlationId;
            VehicleFaultClearingRequest = request;
        }

        /// <summary>
        /// Handlers are attached once for each ExecuteAsync call, replacing any earlier pair, and
        /// are detached when the request completes.
        /// </summary>
        private void SetupSubscriptions()
            {
                progressSubscription?.Dispose();
                completedSubscription?.Dispose();

                progressSubscription = Observable.FromEventPattern<VehicleFaultClearingProgressChangedEvent, IVehicleFaultClearingProgressChangedArgs>(
                        h => VehicleFaultClearingRequest.ProgressChanged += h,
                        h => VehicleFaultClearingRequest.ProgressChanged -= h)
                        .Subscribe(
                                x =>
                                {
                                    // Progress percentages go only to ProgressStatus and are
                                    // logged when UpdateProgress returns true. No value reaches
                                    // subscribers.
                                    if (ProgressStatus.UpdateProgress(x.EventArgs.ProgressPercentage))
                                    {
                                        log.Trace(
                                        $"[{LoggingRules.ApciProgress}] Percentage: {x.EventArgs.ProgressPercentage}");
                                    }
                                },
                                x =>
                                {
                                    log.Error($"Received error event: {x}");
                                    // Errors raised by the progress event stream are forwarded
                                    // unchanged, without GetExceptionFromApciError.
                                    OnError(x);
                                });

                completedSubscription = Observable.FromEventPattern<VehicleFaultClearingAsyncCompletedEvent, IVehicleFaultClearingAsyncCompletedArgs>(
                        h => VehicleFaultClearingRequest.AsyncOpCompleted += h,
                        h => VehicleFaultClearingRequest.AsyncOpCompleted -= h)
                        .Subscribe(
                                x =>
                                {
                                    // Both handlers are detached before the result is pushed, so
                                    // later events from the request cannot touch ProgressStatus or
                                    // the stream after it has ended.
                                    progressSubscription?.Dispose();
                                    completedSubscription?.Dispose();

                                    // A non-null Error ends the stream with OnError. Otherwise,
                                    // success is signalled by OnCompleted alone, with no OnNext.
                                    if (x.EventArgs.Error != null)
                                    {
                                        log.Trace($"[{LoggingRules.ApciEvents}] J1587VehicleFaultClearanceAdapter Error");
                                        log.Error("APCI return Error on completed event");
                                        OnError(x.EventArgs.Error.GetExceptionFromApciError());
                                        return;
                                    }

                                    log.Trace($"[{LoggingRules.ApciEvents}] J1587VehicleFaultClearanceAdapter");
                                    OnCompleted();
                                },
                                x =>
                                {
                                    log.Error($"Received error event: {x}");
                                    // As with progress errors, an error from the completion event
                                    // stream is passed on untranslated.
                                    OnError(x);
                                });
            }

            public IObservable<IResponse> ExecuteAsync(
                CancellationToken cancelToken = default(CancellationToken),
                IScheduler subscribeOnScheduler = null)
            {
                // Handlers are attached before the request starts, so a completion raised during
                // ExecuteAsync is still caught.
                SetupSubscriptions();
                try
                {
                    log.Trace($"[{LoggingRules.ApciExecution}] J1587VehicleFaultClearanceAdapter");
                    VehicleFaultClearingRequest.ExecuteAsync();
                }
                catch (Exception e)
                {
                    log.Trace($"[{LoggingRules.ApciEvents}] J1587VehicleFaultClearanceAdapter");
                    // A throw while starting becomes OnError on the stream instead of propagating
                    // to the caller. The handlers stay attached in that case, since only the
                    // completion event detaches them.
                    OnError(e.GetExceptionFromApciError());
                }

                // No OfType filter is applied, unlike the traffic adapter. Subscribers see only an
                // error or completion.
                return this.AsObservable();
            }
        }
    }
