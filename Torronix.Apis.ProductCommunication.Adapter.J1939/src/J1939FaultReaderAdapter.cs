/*
 * Reads J1939 fault codes through an APCI fault request and publishes them as a stream of
 * responses. ExecuteAsync first attaches handlers to the request's ProgressChanged and
 * AsyncOpCompleted events, then starts the request and returns the adapter as an observable. Each
 * progress event updates the shared ProgressStatus. When a progress event carries faults, they are
 * matched against the known nodes and pushed as a J1939FaultReaderResponse. The completion event
 * ends the stream with OnCompleted, or with OnError if the request reported an error. Dispose
 * detaches both handlers before the base cleanup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.Fault;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.Apis.Domain.Faults;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Adapter.J1939.Models;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.SAEJ1939;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using System.Reactive.Subjects;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939
{
    sealed class J1939FaultReaderAdapter : AdapterBase<IFaultReaderAdapter>, IFaultReaderAdapter
    {

        private readonly ILog log;

        private readonly IVehicleFaultRequest faultRequest;

        /// <summary>
        /// Makes repeated Dispose calls no-ops.
        /// </summary>
        private bool isDisposed;

        /// <summary>
        /// May be null, in which case every fault batch maps to an empty list. Faults are matched
        /// to these nodes by source address.
        /// </summary>
        private readonly List<Node> nodes;

        /// <summary>
        /// Both event subscriptions are kept so a later ExecuteAsync can replace them and Dispose
        /// can release them.
        /// </summary>
        private IDisposable progressSubscription;

        private IDisposable completedSubscription;

        public J1939FaultReaderAdapter(ILog log, IVehicleFaultRequest request, List<Node> nodes, Guid identifier, Guid correlationId, ProgressStatus progress) : base(new Subject<IResponse>(), progress, null)
        {

            // Only the request is checked for null; a null node list is handled later in
            // GetFaultResults.
            if (request == null)
            {
                throw new System.ArgumentNullException("request");
            }

            this.faultRequest = request;
            this.log = log;
            this.nodes = nodes;
            Identifier = identifier;
            CorrelationId = correlationId;
        }

        public IObservable<IResponse> ExecuteAsync(CancellationToken cancelToken = default(CancellationToken),
            IScheduler subscribeOnScheduler = null)
        {
            // The handlers are attached before the request starts, so events it raises are not
            // missed.
            SetupSubscriptions();
            try
            {
                log.Trace($"[{LoggingRules.Begin}] J1939FaultReaderAdapter", "D:\\agents\\buildagent01\\_work\\50\\s\\CSDK\\ProductCommunication\\Adapter\\Torronix.Apis.ProductCommunication.Adapter.J1939\\J1939FaultReaderAdapter.cs", "ExecuteAsync", 65);
                faultRequest.ExecuteAsync(null);
            }
            catch (Exception error)
            {
                OnError(error.GetExceptionFromApciError());
                log.Trace($"[{LoggingRules.End}] J1939FaultReaderAdapter", "D:\\agents\\buildagent01\\_work\\50\\s\\CSDK\\ProductCommunication\\Adapter\\Torronix.Apis.ProductCommunication.Adapter.J1939\\J1939FaultReaderAdapter.cs", "ExecuteAsync", 71);
            }

            // AsObservable exposes only the observable side, so callers cannot push into the
            // adapter's stream.
            return this.AsObservable();
        }

        public Protocols Protocol => Protocols.J1939;

        private void SetupSubscriptions()
        {
            // Old subscriptions are disposed first. Otherwise a second ExecuteAsync would attach
            // duplicate handlers and emit each response twice.
            progressSubscription?.Dispose();
            completedSubscription?.Dispose();

            progressSubscription = Observable
                .FromEventPattern<FaultRequestProgressChangedEvent, IFaultRequestProgressChangedArgs>(
                    h => faultRequest.ProgressChanged += h, h => faultRequest.ProgressChanged -= h)
                .Subscribe(x =>
                {
                    try
                    {
                        // The progress trace is written only when UpdateProgress returns true.
                        if (this.ProgressStatus.UpdateProgress(x.EventArgs.ProgressPercentage))
                        {
                            log.Trace($"[{LoggingRules.Progress}] Percentage: {x.EventArgs.ProgressPercentage}", "D:\\agents\\buildagent01\\_work\\50\\s\\CSDK\\ProductCommunication\\Adapter\\Torronix.Apis.ProductCommunication.Adapter.J1939\\J1939FaultReaderAdapter.cs", "SetupSubscriptions", 100);
                        }

                        // A null or empty fault list is only traced and produces no response. A
                        // non-empty list always produces a response, even when none of its faults
                        // match a node.
                        if (x.EventArgs.Faults != null && x.EventArgs.Faults.Any())
                        {
                            var nodeResults = GetFaultResults(x.EventArgs.Faults);
                            log.Info($"Received {nodeResults.Count} fault(s): [{string.Join(" - ", nodeResults)}]", "D:\\agents\\buildagent01\\_work\\50\\s\\CSDK\\ProductCommunication\\Adapter\\Torronix.Apis.ProductCommunication.Adapter.J1939\\J1939FaultReaderAdapter.cs",  "SetupSubscriptions", 105);
                            OnNext(new J1939FaultReaderResponse(nodeResults) {Identifier = Identifier, CorrelationId = CorrelationId });
                        }
                        else
                        {
                            log.Trace($"[{LoggingRules.Progress}] Apci Node Request Progression event received percentage: {x.EventArgs.ProgressPercentage}", "D:\\agents\\buildagent01\\_work\\50\\s\\CSDK\\ProductCommunication\\Adapter\\Torronix.Apis.ProductCommunication.Adapter.J1939\\J1939FaultReaderAdapter.cs",  "SetupSubscriptions", 114);
                        }
                    }
                    catch (Exception exp)
                    {
                        log.Error($"Failed to get node results. {exp}", "D:\\agents\\buildagent01\\_work\\50\\s\\CSDK\\ProductCommunication\\Adapter\\Torronix.Apis.ProductCommunication.Adapter.J1939\\J1939FaultReaderAdapter.cs",  "SetupSubscriptions", 119);
                        OnError(exp);
                    }
                }, x =>
                {
                    log.Error($"Received error event: {x}", "D:\\agents\\buildagent01\\_work\\50\\s\\CSDK\\ProductCommunication\\Adapter\\Torronix.Apis.ProductCommunication.Adapter.J1939\\J1939FaultReaderAdapter.cs", "SetupSubscriptions", 125);
                    OnError(x);
                });

            completedSubscription = Observable
                .FromEventPattern<FaultRequestAsyncCompletedEvent, IFaultRequestAsyncCompletedArgs>(
                    h => faultRequest.AsyncOpCompleted += h, h => faultRequest.AsyncOpCompleted -= h)
                .Subscribe(x =>
                {
                    // The completion event decides how the stream ends. A reported error is
                    // converted and sent with OnError; otherwise OnCompleted closes the stream.
                    if (x.EventArgs.Error != null)
                    {
                        OnError(x.EventArgs.Error.GetExceptionFromApciError());
                        log.Trace($"[{LoggingRules.End}] J1939FaultReaderAdapter Error", "D:\\agents\\buildagent01\\_work\\50\\s\\CSDK\\ProductCommunication\\Adapter\\Torronix.Apis.ProductCommunication.Adapter.J1939\\J1939FaultReaderAdapter.cs", "SetupSubscriptions", 138);
                        log.Error("APCI return Error on completed event", "D:\\agents\\buildagent01\\_work\\50\\s\\CSDK\\ProductCommunication\\Adapter\\Torronix.Apis.ProductCommunication.Adapter.J1939\\J1939FaultReaderAdapter.cs", "SetupSubscriptions", 139);
                    }
                    else
                    {
                        log.Trace($"[{LoggingRules.End}] J1939FaultReaderAdapter", "D:\\agents\\buildagent01\\_work\\50\\s\\CSDK\\ProductCommunication\\Adapter\\Torronix.Apis.ProductCommunication.Adapter.J1939\\J1939FaultReaderAdapter.cs", "SetupSubscriptions", 143);
                        OnCompleted();
                    }
                }, x =>
                {
                    log.Error($"Received error event: {x}", "D:\\agents\\buildagent01\\_work\\50\\s\\CSDK\\ProductCommunication\\Adapter\\Torronix.Apis.ProductCommunication.Adapter.J1939\\J1939FaultReaderAdapter.cs", "SetupSubscriptions", 149);
                    OnError(x);
                });
        }

        private List<Fault> GetFaultResults(IList<IFault> apciFaults)
        {
            // With no node list, nothing can be matched, so an empty list is returned.
            if (nodes == null)
            {
                return new List<Fault>(0);
            }

            var faults = new List<Fault>();

            // Faults that are not IJ1939Fault are skipped silently by OfType.
            foreach (IJ1939Fault j1939Fault in apciFaults.OfType<IJ1939Fault>())
            {
                // Picks the first node whose NodeId is a J1939Id and whose SA string equals the
                // fault's SA converted with ToString. The comparison is on strings, so the node's
                // SA must be stored in exactly that text form. For example, a stored "03" does not
                // match a fault whose SA formats as "3". A fault with no matching node is dropped.
                var node = nodes
                    .Where(n => n.NodeId is J1939Id)
                    .Select(n => new {n, j1939NId = (J1939Id) n.NodeId})
                    .Where(h => h.j1939NId.SA == j1939Fault.NodeId.SA.ToString())
                    .Select(h => h.n)
                    .FirstOrDefault();

                if (node != null)
                {
                    // The reported fault is keyed by a J1939Id built from the matched node's Id,
                    // not from the fault's own node id.
                    var j1939Id = new J1939Id(node.NodeId.Id);
                    // Pending maps to Pending and Active maps to Active. Every other DTC status
                    // becomes Inactive.
                    var j1939FaultState = j1939Fault.DtcStatus == J1939Status.Pending
                        ? J1939FaultState.Pending
                        : j1939Fault.DtcStatus == J1939Status.Active
                            ? J1939FaultState.Active
                            : J1939FaultState.Inactive;
                    // The fault identifier combines the FMI with the fault's identifier; the last
                    // constructor argument is passed as null.
                    var fault = new Fault(j1939Id,
                        new J1939FaultIdentifier(j1939Fault.Id.Fmi, j1939Fault.Id.Identifier),
                        new J1939FaultStatus(j1939FaultState), null);

                    faults.Add(fault);
                }

            }

            log.Debug($"Read node: [" + string.Join(", ", faults.Select(x => x.ToString())) + "]", "D:\\agents\\buildagent01\\_work\\50\\s\\CSDK\\ProductCommunication\\Adapter\\Torronix.Apis.ProductCommunication.Adapter.J1939\\J1939FaultReaderAdapter.cs", "GetFaultResults", 191);
            return faults;
        }

        /// <summary>
        /// The subscriptions are disposed before base.Dispose, so the handlers are detached from
        /// the request before base cleanup. The flag is set only after both steps finish.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.isDisposed)
            {
                return;
            }

            progressSubscription?.Dispose();
            completedSubscription?.Dispose();
            base.Dispose(disposing);
            this.isDisposed = true;
        }
    }
}
