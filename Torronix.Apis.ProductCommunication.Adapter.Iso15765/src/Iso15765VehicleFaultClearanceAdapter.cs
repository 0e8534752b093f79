/*
 * Runs one vehicle fault-clearing request and reports its outcome through the adapter's response
 * observable. ExecuteAsync first attaches handlers to the request's progress and completion
 * events, then starts the request and returns the observable. Progress events only update the
 * shared ProgressStatus. The completion event ends the stream with either the converted error or a
 * completion, and no response items are emitted. A completion event or a failed start disposes the
 * shared subscription container, which detaches both handlers.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.Fault;

namespace Torronix.Apis.ProductCommunication.Adapter.Iso15765
{
    internal class Iso15765VehicleFaultClearanceAdapter : AdapterBase<IVehicleFaultClearAdapter>, IVehicleFaultClearAdapter
    {
        private readonly ILog log;

        /// <summary>
        /// Holds both event subscriptions so that completion, or a failure at start, can detach
        /// them with a single Dispose call.
        /// </summary>
        private readonly CompositeDisposable subscriptions = new CompositeDisposable();

        private IVehicleFaultClearing VehicleFaultClearingRequest { get; }

        public Protocols Protocol => Protocols.Iso15765;

        /// <summary>
        /// A new Subject is handed to the base class as the response channel. The identifiers and
        /// the request are stored for later use.
        /// </summary>
        internal Iso15765VehicleFaultClearanceAdapter(ILog log, IVehicleFaultClearing request, Guid identifier, Guid correlationId, ProgressStatus progress)
            : base(new Subject<IResponse>(), progress)
        {
            this.log = log;
            Identifier = identifier;
            CorrelationId = correlationId;
            VehicleFaultClearingRequest = request;
        }

        private void SetupSubscriptions()
        {
            // FromEventPattern adds the handler to ProgressChanged when subscribed and removes it
            // when the subscription is disposed.
            subscriptions.Add(Observable.FromEventPattern<VehicleFaultClearingProgressChangedEvent, IVehicleFaultClearingProgressChangedArgs>(
                handler => VehicleFaultClearingRequest.ProgressChanged += handler, handler => VehicleFaultClearingRequest.ProgressChanged -= handler)
                .Subscribe(x =>
                {
                    // Logs only when UpdateProgress returns true, so reported percentages that are
                    // not accepted leave no trace entry.
                    if (ProgressStatus.UpdateProgress(x.EventArgs.ProgressPercentage))
                        this.log.Trace($"[{LoggingRules.DebugLow}] Percentage: {x.EventArgs.ProgressPercentage}");
                },
                x =>
                {
                    this.log.Error($"Received error event: {x}");
                    OnError(x);
                }));

            subscriptions.Add(Observable.FromEventPattern<VehicleFaultClearingAsyncCompletedEvent, IVehicleFaultClearingAsyncCompletedArgs>(
                handler => VehicleFaultClearingRequest.AsyncOpCompleted += handler, handler => VehicleFaultClearingRequest.AsyncOpCompleted -= handler).
                Subscribe(x =>
                {
                    // A non-null Error on the completion arguments means the request failed. It is
                    // converted to an exception and ends the stream instead of completing it.
                    if (x.EventArgs.Error != null)
                    {
                        this.log.Trace($"[{LoggingRules.DebugHigh}] Iso15765VehicleFaultClearanceAdapter Error");
                        this.log.Error("APCI return Error on completed event");
                        OnError(x.EventArgs.Error.GetExceptionFromApciError());
                        // Detaching the handlers here stops any later event from reaching a stream
                        // that has already ended.
                        subscriptions.Dispose();
                        return;
                    }

                    this.log.Trace($"[{LoggingRules.DebugHigh}] Iso15765VehicleFaultClearanceAdapter");
                    OnCompleted();
                    subscriptions.Dispose();
                },
                x =>
                {
                    this.log.Error($"Received error event: {x}");
                    OnError(x);
                }));
        }

        public IObservable<IResponse> ExecuteAsync(CancellationToken cancelToken = default, System.Reactive.Concurrency.IScheduler subscribeOnScheduler = null)
        {
            // Handlers are attached before the request starts, so events raised while ExecuteAsync
            // is still running are not missed.
            SetupSubscriptions();

            try
            {
                this.log.Trace($"[{LoggingRules.DebugMedium}] Iso15765VehicleFaultClearanceAdapter");
                VehicleFaultClearingRequest.ExecuteAsync(null);
            }
            catch (Exception ex)
            {
                this.log.Trace($"[{LoggingRules.DebugHigh}] Iso15765VehicleFaultClearanceAdapter");
                // A synchronous failure at start ends the stream with the converted exception and
                // detaches the handlers that were just attached.
                OnError(ex.GetExceptionFromApciError());
                subscriptions.Dispose();
            }

            return this.AsObservable();
        }
    }
}
