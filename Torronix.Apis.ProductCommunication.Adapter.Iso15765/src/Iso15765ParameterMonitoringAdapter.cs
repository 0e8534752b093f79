/*
 * Wraps one ISO 15765 parameter-monitoring request and turns its events into a stream of IResponse
 * messages. ExecuteAsync first subscribes to the request's completion and progress events and
 * registers a callback on the stop token, and only then starts the request, so early events are
 * not missed. Each progress event becomes one ParameterMonitoringResponse mapping the changed
 * parameters to their values. If converting a batch fails, a WarningResponse is emitted instead.
 * The stream completes when the request reports completion, when a Stop call fails, or right away
 * if the stop token was cancelled before starting.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.Iso15765
{
    #region References

    using System;
    using System.Collections.Generic;
    using System.Reactive;
    using System.Reactive.Concurrency;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Reactive.Threading.Tasks;
    using System.Threading;
    using Torronix.Apis.Domain.Parameters;
    using Torronix.Apis.Domain.Products;
    using Torronix.Apis.Logging;
    using Torronix.Apis.ProductCommunication.Adapter.Common;
    using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
    using Torronix.Apis.ProductCommunication.Adapter.Common.Parameters;
    using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
    using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
    using Torronix.ApciPlus.Architecture.Commands;
    using Torronix.ApciPlus.Architecture.Commands.ParameterMonitoring;
    #endregion

    internal sealed class Iso15765ParameterMonitoringAdapter : AdapterBase<IParameterReaderAdapter>,
        IParameterReaderAdapter
    {
        /// <summary>
        /// Makes Dispose run its cleanup only once.
        /// </summary>
        private bool alreadyDisposed;

        private readonly ILog log;

        private readonly Node node;

        private readonly IParameterMonitoring parameterMonitoringRequest;

        /// <summary>
        /// Cancelling this token calls Stop on the monitoring request; it is the token checked
        /// before starting, not the cancelToken passed to ExecuteAsync.
        /// </summary>
        private readonly CancellationToken stopObservable;

        /// <summary>
        /// Registration handle set by SetupStopSubscription and released in Dispose; it stays null
        /// if ExecuteAsync never ran.
        /// </summary>
        private IDisposable disposeStopObservable;


        internal Iso15765ParameterMonitoringAdapter(ILog log, IParameterMonitoring request,
                                                   Node node, CancellationToken stopObservable,
                                                   Guid identifier, Guid correlationId,
                                                   ProgressStatus progress)
                           : base(new Subject<IResponse>(), progress)
        {
            // Only the request is null-checked; log and node are stored as given, though log is
            // used on every call.
            this.parameterMonitoringRequest = request ?? throw new ArgumentNullException(nameof(request));

            this.log = log;
            this.node = node;
            this.Identifier = identifier;
            this.CorrelationId = correlationId;
            this.stopObservable = stopObservable;
        }

        public Torronix.Apis.Domain.Products.Protocols Protocol => Torronix.Apis.Domain.Products.Protocols.Iso15765;

        public IObservable<IResponse> ExecuteAsync(CancellationToken cancelToken = default(CancellationToken), IScheduler subscribeOnScheduler = null)
        {
            log.Trace("Entering");

            this.SetupCompleteRequestSubscriptions();

            this.SetupProgressSubscriptions();

            // CancellationToken.Register runs the callback at once if the token is already
            // cancelled, so in that case Stop is called here, before the check below.
            this.SetupStopSubscription();


            try
            {
                if (!this.stopObservable.IsCancellationRequested)
                {
                    log.Trace($"[{LoggingRules.MessageFlow}] Iso15765ParameterMonitoringAdapter");
                    log.Debug($"Starting parameter monitoring on node [{this.node.NodeId}]");
                    // The return value is discarded; values and completion arrive only through the
                    // event subscriptions set up above.
                    this.parameterMonitoringRequest.ExecuteAsync(null);
                }
                else
                {
                    log.Debug($"Parameter monitoring on node [{this.node.NodeId}] was cancel before starting");
                    this.OnCompleted();
                }
            }
            catch (Exception ex)
            {
                // A synchronous failure is converted by GetExceptionFromApciError and pushed as
                // the stream's error, while the observable is still returned below.
                this.OnError(ex.GetExceptionFromApciError());
            }

            log.Trace("Leaving");
            return this.AsObservable();
        }

        private void SetupStopSubscription()
        {
            // A successful Stop does not complete the stream here; completion is left to the
            // AsyncOpCompleted subscription.
            disposeStopObservable = stopObservable.Register(() =>
            {
                try
                {
                    parameterMonitoringRequest.Stop();
                }
                catch (Exception)
                {
                    log.Trace($"[{LoggingRules.Completion}] Iso15765ParameterMonitoring");
                    log.Error("APCI return Error on Iso15765ParameterMonitoring Stop call");
                    // When Stop throws, the exception is logged only as a message and the stream
                    // is completed directly, so subscribers are not left waiting for a completion
                    // event.
                    this.OnCompleted();
                }
            });
        }

        private void SetupProgressSubscriptions()
        {
            Observable.FromEventPattern<MonitoringProgressChangedEvent, IMonitoringProgressChangedEventArgs>(
                h => this.parameterMonitoringRequest.ProgressChanged += h,
                h => this.parameterMonitoringRequest.ProgressChanged -= h)
                .Subscribe(x =>
                {
                    // Events without arguments are dropped silently.
                    if (x.EventArgs != null)
                    {
                        // A new dictionary is built for each event and holds only the values
                        // reported as changed in that event.
                        Dictionary<Parameter, MonitoringValue> outputParameters = new Dictionary<Parameter, MonitoringValue>();
                        try
                        {
                            foreach (var changedValue in x.EventArgs.ChangedValues)
                            {
                                // Each key is converted with this adapter's node as the only
                                // candidate, tying the parameter to that node.
                                Parameter parameter = new ParameterParsing().ConvertFromApci(changedValue.Key, new List<Node> { node });
                                MonitoringValue value;
                                // A failed value is kept as a MonitoringValue that carries the
                                // error, so one bad parameter does not fail the batch.
                                if (changedValue.Value.HasError())
                                {
                                    value = new MonitoringValue(changedValue.Value.Error);
                                }
                                else
                                {
                                    value = new MonitoringValue(new ParameterParsing().GetValue(changedValue.Value.Value));
                                }

                                // Add throws if two entries convert to Parameters that compare
                                // equal; that lands in the catch below.
                                outputParameters.Add(parameter, value);
                            }

                            this.OnNext(new ParameterMonitoringResponse(outputParameters));
                        }
                        catch (Exception e)
                        {
                            // Any conversion failure drops the whole batch and sends a warning
                            // instead, and the stream stays open.
                            this.OnNext(new WarningResponse(e));
                        }
                    }
                }, x => { this.OnError(x); });
        }

        private void SetupCompleteRequestSubscriptions()
        {
            Observable.FromEventPattern<MonitoringAsyncCompletedEvent, IMonitoringAsyncCompletedEventArgs>(
                h => this.parameterMonitoringRequest.AsyncOpCompleted += h,
                h => this.parameterMonitoringRequest.AsyncOpCompleted -= h)
                .Subscribe(x =>
                {
                    // Completion is signalled only when the event carries arguments.
                    if (x.EventArgs != null)
                    {
                        this.OnCompleted();
                    }
                }, x =>
                {
                    this.OnError(x);
                });
        }

        protected override void Dispose(bool isCallerDisposeMethod)
        {
            if (alreadyDisposed)
            {
                return;
            }

            // The flag is set before the cleanup calls, so a re-entrant Dispose returns at once.
            alreadyDisposed = true;
            disposeStopObservable?.Dispose();
            base.Dispose(true);
        }
    }
}
