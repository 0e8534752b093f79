/*
 * Turns one vehicle fault request into a stream of responses on the adapter's own observable.
 * ExecuteAsync hooks the request's progress and completion events, then starts the request. Each
 * progress event that carries faults is converted into domain faults, matched to the configured
 * nodes by MID, and pushed as one response. The completion event ends the stream or reports a
 * translated error, and then unhooks both events. Occurrence times are rebuilt from encoded year
 * and day fields only when the request's properties ask for times, and Dispose unhooks the events
 * once before disposing the base.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.J1587
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Concurrency;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Threading;

    using Torronix.ApciPlus.Architecture.Commands;
    using Torronix.ApciPlus.Architecture.Commands.Fault;
    using Torronix.ApciPlus.Architecture.Entities;
    using Torronix.ApciPlus.Tea2;
    using Torronix.Apis.Domain.Faults;
    using Torronix.Apis.Domain.Products;
    using Torronix.Apis.Logging;
    using Torronix.Apis.ProductCommunication.Adapter.Common;
    using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
    using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
    using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
    using Torronix.Apis.ProductCommunication.Infrastructure.Messages.SAEJ1587;

    using Fault = Torronix.Apis.Domain.Faults.Fault;
    using Tea2 = Torronix.ApciPlus.Tea2;

    /// <summary>
    /// The adapter class to fault reader. Implements IFaultReaderAdapter.
    /// </summary>
    sealed internal class J1587FaultReaderAdapter : AdapterBase<IFaultReaderAdapter>, IFaultReaderAdapter
    {
        /// <summary>
        /// The log.
        /// </summary>
        private readonly ILog log;

        /// <summary>
        /// The fault request.
        /// </summary>
        private readonly IVehicleFaultRequest faultRequest;

        /// <summary>
        /// Has the object been disposed.
        /// </summary>
        private bool alreadyDisposed;

        /// <summary>
        /// Nodes used to match each incoming fault's MID. May be null, in which case no fault finds
        /// a node and every response carries an empty list.
        /// </summary>
        private readonly List<Node> nodes;

        /// <summary>
        /// Event subscription handles. They are non-null only between SetupSubscriptions and
        /// DisposeSubscriptions, and are replaced on every ExecuteAsync call.
        /// </summary>
        private IDisposable progressSubscription;

        private IDisposable completedSubscription;

        /// <summary>
        /// Gets the Protocol.
        /// </summary>
        public Protocols Protocol => Protocols.J1587;

        /// <summary>
        /// Initializes a new instance of the <see cref="J1587FaultReaderAdapter"/> class.
        /// </summary>
        /// <param name="log">
        /// The Log interface implementation.
        /// </param>
        /// <param name="request">
        /// The request to send to Apci.
        /// </param>
        /// <param name="nodes">
        /// The nodes that should have faults read.
        /// </param>
        /// <param name="identifier">
        /// The instance ID that the created adapter should have. This ID is used when the adapter creates response messages.
        /// </param>
        /// <param name="correlationId">
        /// The correlation ID that the created adapter should be given. This ID is used when the adapter creates response messages.
        /// If a response is created as the result of a received request, the ID should be the same as the one from the request.
        /// </param>
        /// <param name="progress">Progress status to keep track of requests in queues.</param>
        internal J1587FaultReaderAdapter(
            ILog log, 
            IVehicleFaultRequest request, 
            List<Node> nodes,
            Guid identifier,
            Guid correlationId,
            ProgressStatus progress)
            : base(new Subject<IResponse>(), progress, null)
        {
            // Only the request is checked; log and nodes are stored as given, and a null log would
            // fail at the first trace call.
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            this.faultRequest = request;
            this.log = log;
            this.nodes = nodes;
            this.Identifier = identifier;
            this.CorrelationId = correlationId;
        }

        /// <summary>
        /// The execute async.
        /// </summary>
        /// <param name="cancelToken">
        /// The cancel Token.
        /// </param>
        /// <param name="subscribeOnScheduler">
        /// The subscribe on scheduler.
        /// </param>
        /// <returns>
        /// A Response based on IObservable.
        /// </returns>
        public IObservable<IResponse> ExecuteAsync(CancellationToken cancelToken = default(CancellationToken), IScheduler subscribeOnScheduler = null)
        {
            // Events are hooked before the request starts, so progress or completion raised during
            // the start call reaches the handlers. Calling this again first drops earlier
            // subscriptions, so repeated calls never double-forward events.
            this.SetupSubscriptions();

            try
            {
                this.log.Trace($"[{LoggingRules.Requests}] J1587FaultReaderAdapter");
                // Any return value is ignored; results arrive only through the ProgressChanged and
                // AsyncOpCompleted events hooked above.
                this.faultRequest.ExecuteAsync(null);
            }
            catch (Exception ex)
            {
                // Note: When a Build-In3 problem occur, it is currently passed on as a generic exception. In order to translate it to a something meaningful, we need use the below method.
                this.OnError(ex.GetExceptionFromApciError());
                // After a failed start the error has been pushed through OnError, but the event
                // subscriptions remain hooked and the observable is still returned below.
                this.log.Trace($"[{LoggingRules.Functions}] J1587FaultReaderAdapter");
            }

            return this.AsObservable();
        }

        private void SetupSubscriptions()
        {
            this.DisposeSubscriptions();
            this.progressSubscription = Observable
                .FromEventPattern<FaultRequestProgressChangedEvent, IFaultRequestProgressChangedArgs>(
                    h => this.faultRequest.ProgressChanged += h,
                    h => this.faultRequest.ProgressChanged -= h)
                .Subscribe(
                    x =>
                        {
                            try
                            {
                                // The percentage is logged only when UpdateProgress returns true;
                                // the progress status is updated on every event either way.
                                if (this.ProgressStatus.UpdateProgress(x.EventArgs.ProgressPercentage))
                                {
                                    this.log.Trace($"[{LoggingRules.Percentage}] Percentage: {x.EventArgs.ProgressPercentage}");
                                }

                                // Events without faults (null or empty list) only log. Each event
                                // with faults yields exactly one response, whose list may still be
                                // empty when no fault matches a node.
                                if (x.EventArgs.Faults != null && x.EventArgs.Faults.Any())
                                {
                                    var retVal = this.GetFaultResults(x.EventArgs.Faults);
                                    this.log.Info($"Received {retVal.Count} fault(s): [{string.Join(" - ", retVal)}]");
                                    var response = new J1587FaultReaderResponse(retVal)
                                    {
                                        Identifier = this.Identifier, 
                                        CorrelationId = this.CorrelationId
                                    };
                                    this.OnNext(response);
                                }
                                else
                                {
                                    this.log.Trace($"[{LoggingRules.Percentage}] Apci Node Request Progression event received percentage: {x.EventArgs.ProgressPercentage}");
                                }
                            }
                            catch (Exception e)
                            {
                                // Conversion failures are reported through OnError, e.g. an
                                // unknown fault type or a fault that is not a Tea2 fault. The
                                // subscription itself stays active for later events.
                                this.log.Error($"Failed to get node results. {e}");
                                this.OnError(e);
                            }
                        },
                    x =>
                        {
                            this.log.Error($"Received error event: {x}");
                            this.OnError(x);
                        });

            this.completedSubscription = Observable
                .FromEventPattern<FaultRequestAsyncCompletedEvent, IFaultRequestAsyncCompletedArgs>(
                    h => this.faultRequest.AsyncOpCompleted += h,
                    h => this.faultRequest.AsyncOpCompleted -= h)
                .Subscribe(
                    x =>
                        {
                            // A completion with an error pushes the translated exception through
                            // OnError; a clean completion calls OnCompleted. Both paths then
                            // unhook the events.
                            if (x.EventArgs.Error != null)
                            {
                                // Note: When a Build-In3 problem occur, it is currently passed on as a generic exception. In order to translate it to a something meaningful, we need use the below method.
                                this.OnError(x.EventArgs.Error.GetExceptionFromApciError());
                                this.log.Trace($"[{LoggingRules.Functions}] J1587FaultReaderAdapter Error");
                                this.log.Error("APCI return Error on completed event");
                            }
                            else
                            {
                                this.log.Trace($"[{LoggingRules.Functions}] J1587FaultReaderAdapter");
                                this.OnCompleted();
                            }

                            // Unhooking inside the handler means any later events from the same
                            // request are not forwarded. Only a new ExecuteAsync hooks them again.
                            this.DisposeSubscriptions();
                        },
                    x =>
                        {
                            this.log.Error($"Received error event: {x}");
                            this.OnError(x);
                        });
        }

        /// <summary>
        /// Both handles are disposed and nulled, so a second call does nothing. This lets
        /// SetupSubscriptions and Dispose call it without checking state.
        /// </summary>
        private void DisposeSubscriptions()
        {
            this.progressSubscription?.Dispose();
            this.completedSubscription?.Dispose();
            this.progressSubscription = null;
            this.completedSubscription = null;
        }

        /// <summary>
        /// Builds domain faults from the raw list, keeping list order and dropping faults whose MID
        /// matches no node.
        /// </summary>
        private List<Fault> GetFaultResults(IList<IFault> apciFaults)
        {
            var retVal = new List<Fault>();

            foreach (IFault fault in apciFaults)
            {
                // A direct cast: a fault of another type throws InvalidCastException, which the
                // progress handler turns into OnError.
                var tea2ApciFault = (Tea2.Fault)fault;

                // The protocol check runs first, so the MidId cast is applied only to J1587 nodes.
                // The raw MID is compared as text, e.g. a fault MID of 128 matches a node whose
                // Mid is "128". The first match wins.
                var node = this.nodes?.FirstOrDefault(n =>
                    n.NodeId.Protocol == this.Protocol
                    && ((MidId)n.NodeId).Mid.Equals(tea2ApciFault.NodeId.Mid.ToString()));

                if (node is object)
                {
                    // The domain id is built fresh from the node's Id rather than reusing the
                    // node's id object.
                    var id = new MidId(node.NodeId.Id);
                    var faultType = tea2ApciFault.FaultType;
                    // Active 1 gives active only and 0 gives passive only; any other value leaves
                    // both flags false.
                    var active = tea2ApciFault.Active == 1;
                    var passive = tea2ApciFault.Active == 0;

                    // Fault types map PID to A, SID to E, PPID to M and PSID to S. Any other type
                    // throws, which aborts the whole batch. The identifier is narrowed to ushort.
                    var apciDomainFault = new Fault(
                        id,
                        new Tea2FaultIdentifier(
                            faultType switch
                            {
                                FaultType.PID => Tea2FaultType.A,
                                FaultType.SID => Tea2FaultType.E,
                                FaultType.PPID => Tea2FaultType.M,
                                FaultType.PSID => Tea2FaultType.S,
                                _ => throw new InvalidOperationException($"Unknown Tea2FaultType: {faultType}")
                            },
                            (ushort)tea2ApciFault.Identifier,
                            tea2ApciFault.Fmi),
                        new Tea2FaultStatus(active, passive),
                        this.GetExtendedData(tea2ApciFault));

                    retVal.Add(apciDomainFault);
                }
            }

            this.log.Debug($"Read node: [{string.Join(", ", retVal.Select(x => x.ToString()))}]");

            return retVal;
        }

        /// <summary>
        /// Returns null unless the request's properties include WantTimes. The two timestamps are
        /// parsed independently: a failure leaves that one null and logs a warning, while the
        /// counter is always kept.
        /// </summary>
        private IFaultExtendedData GetExtendedData(Tea2.Fault fault)
        {
            if (!((FaultProperties)this.faultRequest.Properties).HasFlag(FaultProperty.WantTimes))
            {
                return null;
            }

            DateTime? firstOccurrence = null;
            DateTime? lastOccurrence = null;

            try
            {
                firstOccurrence =
                    GetRealDateTime(
                        fault.FirstYear, 
                        fault.FirstMonth, 
                        fault.FirstDay,
                        fault.FirstHour,
                        fault.FirstMinute,
                        0);
            }
            catch
            {
                // Rebuilds the same components as text, with the same year and day conversions, so
                // the warning shows what could not be turned into a DateTime.
                var incorrectDateTime =
                    GetRealDateTimeString(
                        fault.FirstYear, 
                        fault.FirstMonth, 
                        fault.FirstDay,
                        fault.FirstHour,
                        fault.FirstMinute,
                        0);

                this.log.Warn(
                    $"Unable to parse first occurrence {incorrectDateTime} on fault {fault.Id}.");
            }

            try
            {
                lastOccurrence =
                    GetRealDateTime(
                        fault.LastYear,
                        fault.LastMonth,
                        fault.LastDay,
                        fault.LastHour,
                        fault.LastMinute,
                        0);
            }
            catch
            {
                var incorrectDateTime =
                    GetRealDateTimeString(
                        fault.LastYear, 
                        fault.LastMonth, 
                        fault.LastDay,
                        fault.LastHour,
                        fault.LastMinute,
                        0);

                this.log.Warn(
                    $"Unable to parse last occurrence {incorrectDateTime} on fault {fault.Id}.");
            }

            return new Tea2FaultExtendedData(
                firstOccurrence,
                lastOccurrence,
                (int)fault.Counter);
        }

        /// <summary>
        /// Components are joined without padding. For example, year 35, month 6, day 57, hour 14
        /// and minute 5 give "2020-6-15 14:5:0".
        /// </summary>
        private static string GetRealDateTimeString(
            int year, int month, int day,
            int hour, int minute, int second)
        {
            var somePartOfDate = string.Join(
                "-", 
                GetRealYear(year), 
                month, 
                GetRealDay(day));
            var somePartOfTime = string.Join(
                ":", 
                hour, 
                minute, 
                second);
            var wholeDateTime = string.Join(" ", somePartOfDate, somePartOfTime);

            return wholeDateTime;
        }

        /// <summary>
        /// The DateTime constructor throws ArgumentOutOfRangeException for any invalid component,
        /// e.g. month 0, or a raw day of 0, which converts to day 0. Callers always pass 0 seconds,
        /// and the result is marked Local.
        /// </summary>
        private static DateTime GetRealDateTime(
            int year, int month, int day, 
            int hour, int minute, int second)
        {
            return 
                new DateTime(
                    GetRealYear(year), 
                    month, 
                    GetRealDay(day),
                    hour,
                    minute,
                    second,
                    DateTimeKind.Local);
        }

        /// <summary>
        /// Adds a fixed offset, e.g. raw 0 gives 1985 and raw 35 gives 2020.
        /// </summary>
        private static int GetRealYear(int year) => year + 1985;

        /// <summary>
        /// Divides by four and rounds up: raw 1 to 4 give day 1, 5 to 8 give day 2, and 124 gives
        /// day 31.
        /// </summary>
        private static int GetRealDay(int day) => (int)Math.Ceiling(day / 4.0);

        /// <summary>
        /// The dispose.
        /// </summary>
        /// <param name="isCallerDisposeMethod">
        /// The is Caller Dispose Method.
        /// </param>
        protected override void Dispose(bool isCallerDisposeMethod)
        {
            // "Entering" is logged even on repeated calls, before the already-disposed check
            // returns early.
            this.log.Trace("Entering");
            if (this.alreadyDisposed)
            {
                return;
            }

            // The flag is set before cleanup, so a second call returns immediately even if cleanup
            // below throws.
            this.alreadyDisposed = true;

            this.DisposeSubscriptions();

            // The base is always disposed with true, whatever value was passed in
            // isCallerDisposeMethod.
            base.Dispose(true);

            this.log.Trace("Leaving");
        }
    }
}
