/*
 * Reads fault codes from vehicle nodes through an asynchronous fault request and publishes them as
 * Iso15765FaultReaderResponse items. ExecuteAsync attaches handlers to the request's progress and
 * completion events, starts the request and returns the adapter as an observable. Each progress
 * event that carries faults is mapped by GetFaultResults: faults whose physical address matches a
 * known node become domain Fault objects with identifier, status and extended data, and all others
 * are dropped. The completion event ends the sequence with an error or a completion. Both
 * subscriptions are kept in one CompositeDisposable that Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Torronix.Apis.Domain.Faults;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.ISO15765;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.Fault;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Tea2Plus.Entities;
using ExtendedData = Torronix.ApciPlus.Tea2Plus.Entities.ExtendedDataRecordNumber;
using Fault = Torronix.Apis.Domain.Faults.Fault;

namespace Torronix.Apis.ProductCommunication.Adapter.Iso15765
{
    /// <summary>
    /// Adapter for ISO15765 FaultReader
    /// </summary>
    internal sealed class Iso15765FaultReaderAdapter : AdapterBase<IFaultReaderAdapter>, IFaultReaderAdapter
    {
        private readonly ILog log;
        /// <summary>
        /// Makes Dispose idempotent.
        /// </summary>
        private bool alreadyDisposed;
        /// <summary>
        /// Known nodes used to map a fault's physical address to a node identity; when this is
        /// null, nodes?. yields null, so no fault matches and every fault is dropped.
        /// </summary>
        private readonly List<Node> nodes;
        /// <summary>
        /// Holds both event subscriptions so Dispose can detach them from the request together.
        /// </summary>
        private readonly CompositeDisposable requestSubscriptions = new CompositeDisposable();

        /// <summary>
        /// Creates a new instance of <see cref="Iso15765FaultReaderAdapter"/>
        /// </summary>
        /// <param name="log">The <see cref="ILog"/>.</param>
        /// <param name="request">The <see cref="IVehicleFaultRequest"/>.</param>
        /// <param name="nodes">The known nodes.</param>
        /// <param name="identifier">The <see cref="Guid"/>.</param>
        /// <param name="correlationId">The <see cref="Guid"/>.</param>
        /// <param name="progress">The <see cref="ProgressStatus"/>.</param>
        internal Iso15765FaultReaderAdapter(
            ILog log,
            IVehicleFaultRequest request,
            List<Node> nodes,
            Guid identifier,
            Guid correlationId,
            ProgressStatus progress)
            : base(new Subject<IResponse>(), progress, null)
        {
            // The request is required; a null request throws here instead of failing later in
            // ExecuteAsync.
            FaultRequest = request ?? throw new ArgumentNullException(nameof(request));
            this.log = log;
            this.nodes = nodes;
            Identifier = identifier;
            CorrelationId = correlationId;
        }

        /// <summary>
        /// Executes the command in a non-blocking way.
        /// Returns an <see cref="IObservable{IResponse}"/> of the specified response type.
        /// </summary>
        /// <param name="cancelToken">Allows the termination of the request.</param>
        /// <param name="subscribeOnScheduler">Specifies the <see cref="IScheduler"/> on which observers subscribe on.</param>
        /// <returns>An observable sequence whose observers will be notified about the adapters progress and results when they happen.</returns>
        public IObservable<IResponse> ExecuteAsync(
            CancellationToken cancelToken = default(CancellationToken),
            IScheduler subscribeOnScheduler = null)
        {
            // Handlers are attached before the request starts, so events raised as soon as it runs
            // are observed.
            SetupSubscriptions();
            try
            {
                log.Trace($"[{LoggingRules.ApciMethod}] Iso15765FaultReaderAdapter");
                FaultRequest.ExecuteAsync(null);
            }
            catch (Exception x)
            {
                // A synchronous start failure is turned into an error notification; the observable
                // is still returned.
                OnError(x.GetExceptionFromApciError());
                log.Trace($"[{LoggingRules.ApciError}] Iso15765FaultReaderAdapter");
            }

            return this.AsObservable();
        }

        /// <summary>
        /// Gets the fault request for sid 19
        /// </summary>
        private IVehicleFaultRequest FaultRequest { get; }

        /// <summary>
        /// Get Protocol.
        /// </summary>
        public Protocols Protocol => Protocols.Iso;

        private void SetupSubscriptions()
        {
            requestSubscriptions.Add(Observable.FromEventPattern<FaultRequestProgressChangedEvent, IFaultRequestProgressChangedArgs>
                (
                    h => FaultRequest.ProgressChanged += h,
                    h => FaultRequest.ProgressChanged -= h
                )
                .Subscribe(x =>
                {
                    try
                    {
                        // The trace is written only when UpdateProgress returns true; the fault
                        // handling below runs either way.
                        if (ProgressStatus.UpdateProgress(x.EventArgs.ProgressPercentage))
                            log.Trace($"[{LoggingRules.ApciSubscribing}] Percentage: {x.EventArgs.ProgressPercentage}");
                        // Each event with faults produces its own response containing only that
                        // event's faults, so one read can emit several responses; null or empty
                        // fault lists only produce a trace.
                        if (x.EventArgs.Faults != null && x.EventArgs.Faults.Any())
                        {
                            var faultResults = GetFaultResults(x.EventArgs.Faults);
                            log.Info($"Received {faultResults.Count} faultcode(s).");
                            // The response carries the adapter's identifiers so consumers can
                            // relate it to this request.
                            var response = new Iso15765FaultReaderResponse(faultResults)
                                {Identifier = Identifier, CorrelationId = CorrelationId};
                            OnNext(response);
                        }
                        else
                        {
                            log.Trace($"[{LoggingRules.ApciSubscribing}] Apci Fault Request Progression event received percentage: {x.EventArgs.ProgressPercentage}");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Mapping failures, such as a fault that is not a Tea2PlusFault, end the
                        // sequence with an error.
                        log.Error($"Failed to get fault results. {ex}");
                        OnError(ex);
                    }
                }, x =>
                {
                    log.Warn($"Received error event: {x}");
                    OnError(x);
                }));

            requestSubscriptions.Add(Observable.FromEventPattern<FaultRequestAsyncCompletedEvent, IFaultRequestAsyncCompletedArgs>
                (
                    h => FaultRequest.AsyncOpCompleted += h,
                    h => FaultRequest.AsyncOpCompleted -= h
                ).Subscribe(x =>
                {
                    // A completion carrying an APCI error is converted and reported as an error;
                    // the return keeps OnCompleted from also being called.
                    if (x.EventArgs.Error != null)
                    {
                        OnError(x.EventArgs.Error.GetExceptionFromApciError());
                        log.Trace($"[{LoggingRules.ApciError}] Iso15765FaultReaderAdapter Error");
                        log.Error("APCI return Error on completed event");
                        return;
                    }
                    log.Trace($"[{LoggingRules.ApciError}] Iso15765FaultReaderAdapter");
                    OnCompleted();
                }, x =>
                {
                    log.Warn($"Received error event: {x}");
                    OnError(x);
                }));
        }

        /// <summary>
        /// Builds one domain Fault per incoming fault whose node is known, preserving input order.
        /// Example: faults reported at addresses X and Y with only a node at X in the list give a
        /// one-element result.
        /// </summary>
        private List<Fault> GetFaultResults(IEnumerable<IFault> faults)
        {
            var faultResults = new List<Fault>();
            foreach (var fault in faults)
            {
                // The cast throws for any other IFault implementation, and the progress handler's
                // catch turns that into an error notification.
                var apciPlusFault = (Tea2PlusFault) fault;
                // The first node with an equal physical address wins if several share it.
                var matchingNode = nodes?.FirstOrDefault(node => node.PhysicalAddress == apciPlusFault.Id.NodeId.PhysicalAddress);

                if (matchingNode != null)
                {
                    // If the node's id is not a NodeNameId, family, type and position are all
                    // passed as null.
                    var faultResult = new Fault(new NodeNameId((matchingNode.NodeId as NodeNameId)?.Family,
                            (matchingNode.NodeId as NodeNameId)?.Type, (matchingNode.NodeId as NodeNameId)?.Position),
                        new Tea2PlusFaultIdentifier(
                            apciPlusFault.Dtc.HighByte,
                            apciPlusFault.Dtc.MiddleByte,
                            apciPlusFault.Dtc.FailureTypeByte,
                            apciPlusFault.Doid),
                        new Tea2PlusFaultStatus((Tea2PlusStatusByte)(byte)apciPlusFault.DtcStatusByte),
                        GetExtendedData(apciPlusFault));
                    faultResults.Add(faultResult);
                }
            }
            // Logs every mapped fault in one line, including when the list is empty.
            log.Debug($"Read node: [{string.Join(", ", faultResults.Select(x => x.ToString()))}]"); 
            return faultResults;
        }

        /// <summary>
        /// Returns null when the fault has no extended-data collection. Otherwise it collects the
        /// first-failed timestamp, the every-time-failed timestamp and the occurrence counter.
        /// Unrecognised record numbers are ignored, and a later record with the same number
        /// overwrites an earlier one. Any value not found stays null. Example: records for
        /// first-failed and an occurrence counter of 3 give (that timestamp, null, 3).
        /// </summary>
        private static IFaultExtendedData GetExtendedData(IFaultEx fault)
        {
            if (fault.ExtendedDatas == null)
                return null;

            DateTime? firstOccuredAt = null;
            DateTime? lastOccuredAt = null;
            int? occurenceCount = null;

            foreach (var extendedData in fault.ExtendedDatas)
            {
                switch (extendedData.RecordNumber)
                {
                    case ExtendedData.UtcTimestampDtcFirstFailed:
                        firstOccuredAt = GetDateTime(extendedData.InterpretedValue);
                        break;
                    case ExtendedData.UtcTimestampDtcEveryTimeFailed:
                        lastOccuredAt = GetDateTime(extendedData.InterpretedValue);
                        break;
                    case ExtendedData.OccurrenceCounter:
                        var record = extendedData.InterpretedValue as IScalarRecord;
                        // The counter is taken only when the boxed value is a ushort; any other
                        // type leaves it null.
                        if ((record?.Value != null) && record.Value.Value is ushort count)
                            occurenceCount = count;
                        break;
                }
            }
            return new Tea2PlusFaultExtendedData(firstOccuredAt, lastOccuredAt, occurenceCount);
        }

        /// <summary>
        /// Falls back to DateTime.MinValue when the record is not a date-time record or holds no
        /// DateTime. The caller therefore stores a non-null timestamp even when none could be read.
        /// </summary>
        private static DateTime GetDateTime(IValueRecord valueRecord)
        {
            DateTime result = new DateTime();
            var dateTimeRecord = valueRecord as IDateTimeRecord;
            if ((dateTimeRecord?.Value != null) && dateTimeRecord.Value.Value is DateTime)
            {
                result = (DateTime)dateTimeRecord.Value.Value;
            }
            return result;
        }

        /// <summary>
        /// If not already disposed, disposes all Dispose(true)
        /// </summary>
        /// <param name="isCallerDisposeMethod">True if first call to Dispose(), otherwise False.</param>
        protected override void Dispose(bool isCallerDisposeMethod)
        {
            log.Trace("Entering");

            // Multiple calls to Dispose() is allowed but, cleanup should only be performed once.
            if (alreadyDisposed)
                return;

            // The flag is set before cleanup, so a repeated or re-entrant call returns at once.
            alreadyDisposed = true;
            // Detaches both event handlers from the request before the base class releases its own
            // resources.
            requestSubscriptions.Dispose();
            base.Dispose(true);
            log.Trace("Leaving");
        }
    }
}
