/*
 * Wraps an asynchronous fault-clearing request as an observable operation. ExecuteAsync first
 * attaches Rx subscriptions to the request's ProgressChanged and AsyncOpCompleted events, then
 * starts the request, and returns the adapter as an observable. Progress events feed the shared
 * ProgressStatus. The completion event detaches both subscriptions and then ends the sequence with
 * either an error converted from the APCI error or a completion. A synchronous failure while
 * starting is also reported through OnError instead of being thrown.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.Fault;
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.ProductCommunication.Adapter.Iso15765
{
    internal class Iso15765FaultClearanceAdapter : AdapterBase<IFaultClearanceAdapter>, IFaultClearanceAdapter
    {
        private readonly ILog log;
        /// <summary>
        /// Event subscriptions on the request; SetupSubscriptions replaces them and the completion
        /// handler disposes them.
        /// </summary>
        private IDisposable progressSubscription;
        private IDisposable completedSubscription;

        /// <summary>
        /// The base gets a fresh response subject and the caller's progress tracker; the request is
        /// only stored here and is not started until ExecuteAsync.
        /// </summary>
        internal Iso15765FaultClearanceAdapter(ILog log, IFaultClearing request, Guid identifier, Guid correlationId, ProgressStatus progress)
            : base(new Subject<IResponse>(), progress, null)
        {
            this.log = log;
            Identifier = identifier;
            CorrelationId = correlationId;
            FaultClearingRequest = request;
        }

        private IFaultClearing FaultClearingRequest { get; }

        public Protocols Protocol => Protocols.Iso;

        #region SetupSubscriptions
        private void SetupSubscriptions()
        {
            // Dropping any earlier subscriptions first keeps a repeated ExecuteAsync from leaving
            // duplicate handlers attached to the request's events.
            progressSubscription?.Dispose();
            completedSubscription?.Dispose();
            progressSubscription = Observable.FromEventPattern<FaultClearingProgressChangedEvent, IFaultClearingProgressChangedArgs>
                (
                    h => FaultClearingRequest.ProgressChanged += h,
                    h => FaultClearingRequest.ProgressChanged -= h
                )
                .Subscribe(x =>
                {
                    // The trace is written only when UpdateProgress returns true for the reported
                    // percentage.
                    if (ProgressStatus.UpdateProgress(x.EventArgs.ProgressPercentage))
                        log.Trace($"[{LoggingRules.ApciSubscribing}] Percentage: {x.EventArgs.ProgressPercentage}");
                }, x =>
                {
                    log.Error($"Received error event: {x}");
                    OnError(x);
                });

            completedSubscription = Observable.FromEventPattern<FaultClearingAsyncCompletedEvent, IFaultClearingAsyncCompletedArgs>
                (
                    h => FaultClearingRequest.AsyncOpCompleted += h,
                    h => FaultClearingRequest.AsyncOpCompleted -= h
                )
                .Subscribe(x =>
                {
                    // Both handlers are detached before anything is reported, so events raised
                    // afterwards by the request are no longer observed.
                    progressSubscription?.Dispose();
                    completedSubscription?.Dispose();
                    if (x.EventArgs.Error != null)
                    {
                        log.Trace($"[{LoggingRules.ApciError}] Iso15765FaultClearanceAdapter Error");
                        log.Error("APCI return Error on completed event");
                        // The return skips OnCompleted, so a failed clearance ends with an error
                        // and never with a completion.
                        OnError(x.EventArgs.Error.GetExceptionFromApciError());
                        return;
                    }

                    log.Trace($"[{LoggingRules.ApciError}] Iso15765FaultClearanceAdapter");
                    OnCompleted();
                }, x =>
                {
                    log.Error($"Received error event: {x}");
                    OnError(x);
                });
        }
        #endregion

        #region ExecuteAsync

        public IObservable<IResponse> ExecuteAsync(CancellationToken cancelToken = default(CancellationToken),
            IScheduler subscribeOnScheduler = null)
        {
            // Handlers are attached before the request starts, so events raised as soon as it runs
            // reach them.
            SetupSubscriptions();
            try
            {
                log.Trace($"[{LoggingRules.ApciMethod}] Iso15765FaultClearanceAdapter");
                FaultClearingRequest.ExecuteAsync(null);
            }
            catch (Exception ex)
            {
                log.Trace($"[{LoggingRules.ApciError}] Iso15765FaultClearanceAdapter");
                // The observable is still returned below, so the caller sees this failure as an
                // error notification.
                OnError(ex.GetExceptionFromApciError());
            }
            return this.AsObservable();
        }
        #endregion
    }
}
