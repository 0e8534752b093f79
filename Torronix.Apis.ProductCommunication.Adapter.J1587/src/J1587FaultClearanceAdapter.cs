namespace Torronix.Apis.ProductCommunication.Adapter.J1587
{
    using System;
    using System.Reactive;
    using System.Reactive.Concurrency;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Threading;
    using Torronix.Apis.Domain.Products;
    using Torronix.Apis.Logging;
    using Torronix.ApciPlus.Architecture.Commands;
    using Torronix.ApciPlus.Architecture.Commands.Fault;
    using Torronix.Apis.ProductCommunication.Adapter.Common;
    using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
    using Torronix.Apis.ProductCommunication.Infrastructure.Messages;
    using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
    using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

    /// <summary>
    /// The J1587 Fault clearance adapter.
    /// </summary>
    /// <seealso cref="Torronix.Apis.ProductCommunication.Adapter.Common.AdapterBase{Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter.IFaultClearanceAdapter}" />
    /// <seealso cref="Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter.IFaultClearanceAdapter" />
    internal class J1587FaultClearanceAdapter : AdapterBase<IFaultClearanceAdapter>, IFaultClearanceAdapter
    {
        /// <summary>
        /// The log
        /// </summary>
        private readonly ILog log;

        /// <summary>
        /// The fault clearing request.
        /// </summary>
        private readonly IFaultClearing faultClearingRequest;

        /// <summary>
        /// The current event subscriptions on the request.
        /// </summary>
        private readonly SerialDisposable subscriptions = new SerialDisposable();
        
        /// <summary>
        /// Initializes a new instance of the <see cref="J1587FaultClearanceAdapter"/> class.
        /// </summary>
        /// <param name="log">The log</param>
        /// <param name="request">The J1587 fault clearing request.</param>
        /// <param name="identifier">The identifier.</param>
        /// <param name="correlationId">The correlation identifier.</param>
        /// <param name="progress">The progress.</param>
        /// <exception cref="ArgumentNullException">Log or request cannot be null</exception>
        internal J1587FaultClearanceAdapter(
            ILog log, 
            IFaultClearing request,
            Guid identifier,
            Guid correlationId,
            ProgressStatus progress) 
            : base(new Subject<IResponse>(), progress)
        {
            this.log = log ?? throw new ArgumentNullException(nameof(log));
            this.Identifier = identifier;
            this.CorrelationId = correlationId;
            this.faultClearingRequest = request ?? throw new ArgumentNullException(nameof(request));
        }

        /// <inheritdoc />
        public Protocols Protocol => Protocols.J1587;

        /// <summary>
        /// The method where we setup all subscriptions to APCI.
        /// </summary>
        private void SetupSubscriptions()
        {
            // The subscription handles are stored and replace those of any earlier ExecuteAsync call;
            // they are released when the request completes.
            var progressSubscription = Observable.FromEventPattern<FaultClearingProgressChangedEvent, IFaultClearingProgressChangedArgs>(
                    h => this.faultClearingRequest.ProgressChanged += h,
                    h => this.faultClearingRequest.ProgressChanged -= h)
                .Subscribe(x =>
                {
                    // Progress goes only into ProgressStatus and the log; no progress response is
                    // pushed on the stream.
                    if (this.ProgressStatus.UpdateProgress(x.EventArgs.ProgressPercentage))
                    {
                        this.log.Trace($"[{LoggingRules.PerfProgress}] Percentage: {x.EventArgs.ProgressPercentage}");
                    }
                }, x =>
                {
                    this.log.Error($"Received error event: {x}");
                    this.OnError(x);
                });

            var completedSubscription = Observable.FromEventPattern<FaultClearingAsyncCompletedEvent, IFaultClearingAsyncCompletedArgs>(
                    h => this.faultClearingRequest.AsyncOpCompleted += h,
                    h => this.faultClearingRequest.AsyncOpCompleted -= h)
                .Subscribe(x =>
                {
                    this.subscriptions.Disposable = null;

                    // An error on completion fails the stream; otherwise the stream completes with
                    // no value pushed, so callers see only completion.
                    if (x.EventArgs.Error != null)
                    {
                        this.log.Trace($"[{LoggingRules.PerfEnd}] {nameof(J1587FaultClearanceAdapter)} Error");
                        this.log.Error("APCI return Error on completed event");
                        // APCI errors are translated into domain exceptions before reaching
                        // subscribers.
                        this.OnError(x.EventArgs.Error.GetExceptionFromApciError());
                        return;
                    }

                    this.log.Trace($"[{LoggingRules.PerfEnd}] {nameof(J1587FaultClearanceAdapter)}");
                    this.OnCompleted();
                }, x =>
                {
                    this.log.Error($"Received error event: {x}");
                    this.OnError(x);
                });

            this.subscriptions.Disposable = new CompositeDisposable(progressSubscription, completedSubscription);
        }

        /// <summary>
        /// Executes the fault clearing operation.
        /// </summary>
        /// <param name="cancelToken">The cancellation token. (not supported)</param>
        /// <param name="subscribeOnScheduler">The subscribe on scheduler. (not supported).</param>
        /// <returns>
        /// The reactive result from the operation
        /// </returns>
        public IObservable<IResponse> ExecuteAsync(CancellationToken cancelToken = default(CancellationToken), IScheduler subscribeOnScheduler = null)
        {
            // Handlers are attached before the request starts so that a fast completion is not
            // missed.
            this.SetupSubscriptions();

            try
            {
                this.log.Trace($"[{LoggingRules.PerfStart}] {nameof(J1587FaultClearanceAdapter)}");
                // The cancellation token and scheduler are ignored; the request is started with a
                // null argument and cannot be cancelled from here.
                this.faultClearingRequest.ExecuteAsync(null);
            }
            catch (Exception ex)
            {
                this.subscriptions.Disposable = null;
                this.OnError(ex.GetExceptionFromApciError());
                this.log.Trace($"[{LoggingRules.PerfEnd}] {nameof(J1587FaultClearanceAdapter)}");
            }

            // The stream carries only an error or a completion, never a value.
            return this.AsObservable();
        }
    }
}
