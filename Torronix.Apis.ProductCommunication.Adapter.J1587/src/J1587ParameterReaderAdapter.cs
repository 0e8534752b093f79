/*
 * Turns an asynchronous parameter read on one node into an observable response stream.
 * ExecuteAsync first attaches handlers to the request's progress and completion events, then
 * starts the request and returns the adapter's own stream, narrowed to responses. Progress events
 * that carry parameters are converted against this node and pushed as node responses. The
 * completion event sends the raw results to the optional apciSubject, emits an error response for
 * each failed parameter and completes the stream. The event handlers are detached on successful
 * completion, before a repeated ExecuteAsync and on dispose.
 */
using Torronix.Apis.Domain.Products;
using System.Threading;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using System.Collections.Generic;
using Torronix.Apis.Domain.Parameters;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.Apis.ProductCommunication.Adapter.J1587.Extensions;
using System.Linq;

namespace Torronix.Apis.ProductCommunication.Adapter.J1587
{
    /// <summary>
    ///     The J1587 parameter reader adapter class.
    /// </summary>
    /// <seealso cref="AdapterBase{IParameterReaderAdapter}" />
    /// <seealso cref="IParameterReaderAdapter" />
    internal sealed class J1587ParameterReaderAdapter : AdapterBase<IParameterReaderAdapter>, IParameterReaderAdapter
    {
        /// <summary>
        /// Makes Dispose run its cleanup at most once.
        /// </summary>
        private bool alreadyDisposed;
        private readonly ILog log;
        /// <summary>
        /// Receives the raw results once at completion and is then completed, or gets an error
        /// instead. It may be null, since every use is null-conditional.
        /// </summary>
        private readonly ISubject<IParameterResults> apciSubject;
        private readonly Node node;
        /// <summary>
        /// The request whose ProgressChanged and AsyncOpCompleted events drive everything this
        /// adapter emits.
        /// </summary>
        private readonly IParameterRequest ParameterRequest;
        /// <summary>
        /// These two handles are set together in SetupSubscriptions and nulled by
        /// DisposeSubscriptions, so null means no handlers are attached.
        /// </summary>
        private IDisposable progressSubscription;
        private IDisposable completedSubscription;

        /// <summary>
        ///     Gets the protocol for this adapter.
        /// </summary>
        /// <value>
        ///     The protocol = j1587.
        /// </value>
        public Protocols Protocol => Protocols.J1587;

        /// <summary>
        ///     Initializes a new instance of the <see cref="J1587ParameterReaderAdapter" /> class.
        /// </summary>
        /// <param name="log">The log interface.</param>
        /// <param name="request">The APCI request interface.</param>
        /// <param name="node">The node.</param>
        /// <param name="apciSubject">The subject that gather apci results.</param>
        /// <param name="identifier">The current process identifier.</param>
        /// <param name="correlationId">The process correlationId, to batch connect multiple process.</param>
        /// <param name="progress">The progress status.</param>
        /// <exception cref="ArgumentNullException">Throw if request is null.</exception>
        internal J1587ParameterReaderAdapter(
            ILog log,
            IParameterRequest request,
            Node node,
            ISubject<IParameterResults> apciSubject,
            Guid identifier,
            Guid correlationId,
            ProgressStatus progress)
            : base(new Subject<Infrastructure.Messages.Interfaces.IResponse>(), progress)
        {
            this.apciSubject = apciSubject;

            // Only the request is checked here. log and node are not, and both are dereferenced
            // later in ExecuteAsync and in the event handlers.
            ParameterRequest = request ?? throw new ArgumentNullException(nameof(request));

            this.log = log;

            // These members are not declared in this class, so they are set on members inherited
            // from AdapterBase.
            Identifier = identifier;
            CorrelationId = correlationId;

            this.node = node;
        }

        /// <summary>
        ///     Executes the request asynchronous.
        /// </summary>
        /// <param name="cancelToken">The cancellation token.</param>
        /// <param name="subscribeOnScheduler">The scheduler to use when subscribing to the observable stream.</param>
        /// <returns>A subscription to the data stream.</returns>
        public new IObservable<Infrastructure.Messages.Interfaces.IResponse> ExecuteAsync(CancellationToken cancelToken = default(CancellationToken), IScheduler subscribeOnScheduler = null)
        {
            log.Trace(@"Entering", @"D:\agents\buildagent01.2\_work\50\s\CSDK\ProductCommunication\Adapter\Torronix.Apis.ProductCommunication.Adapter.J1587\J1587ParameterReaderAdapter.cs", @"ExecuteAsync", 49);
            // Handlers are attached before the request starts, so progress or completion raised
            // during or right after ExecuteAsync is not missed.
            SetupSubscriptions();

            try
            {
                log.Trace(string.Format("[{0}] {1}", LoggingRules.J1587, nameof(J1587ParameterReaderAdapter)), @"D:\agents\buildagent01.2\_work\50\s\CSDK\ProductCommunication\Adapter\Torronix.Apis.ProductCommunication.Adapter.J1587\J1587ParameterReaderAdapter.cs", @"ExecuteAsync", 55);
                log.Debug(string.Format("Reading parameters on node [{0}]", node.NodeId), @"D:\agents\buildagent01.2\_work\50\s\CSDK\ProductCommunication\Adapter\Torronix.Apis.ProductCommunication.Adapter.J1587\J1587ParameterReaderAdapter.cs", @"ExecuteAsync", 56);
                // Any return value is ignored, because results arrive only through the events
                // wired above. A synchronous failure is mapped and passed to OnError instead of
                // being rethrown, so the caller still gets an observable and sees the error on it.
                ParameterRequest.ExecuteAsync();
            }
            catch (Exception ex)
            {
                log.Error(@"Failed to excecute parameter reader", @"D:\agents\buildagent01.2\_work\50\s\CSDK\ProductCommunication\Adapter\Torronix.Apis.ProductCommunication.Adapter.J1587\J1587ParameterReaderAdapter.cs", @"ExecuteAsync", 61);
                OnError(ex.GetExceptionFromApciError());
            }

            log.Trace(@"Leaving", @"D:\agents\buildagent01.2\_work\50\s\CSDK\ProductCommunication\Adapter\Torronix.Apis.ProductCommunication.Adapter.J1587\J1587ParameterReaderAdapter.cs", @"ExecuteAsync", 65);
            // AsObservable hides the adapter itself, so callers cannot cast the stream back to the
            // adapter. OfType keeps only IResponse items.
            return this.AsObservable().OfType<Infrastructure.Messages.Interfaces.IResponse>();
        }

        /// <summary>
        /// Wires the request's progress and completion events to this adapter's stream. It is
        /// called once per ExecuteAsync, so each call replaces the previous pair of handlers.
        /// </summary>
        private void SetupSubscriptions()
        {
            // Detaching the previous pair first keeps a second ExecuteAsync from delivering each
            // event to two sets of handlers.
            DisposeSubscriptions();

            // ParameterRequest event handlers for progress changes.
            progressSubscription = Observable.FromEventPattern<ParameterRequestProgressChangedEvent, IParameterRequestProgressChangedArgs>(
                h => ParameterRequest.ProgressChanged += h,
                h => ParameterRequest.ProgressChanged -= h).Subscribe(x =>
            {
                try
                {
                    // The result of UpdateProgress gates only this trace. The parameter handling
                    // below runs for every progress event.
                    if (ProgressStatus.UpdateProgress(x.EventArgs.ProgressPercentage))
                    {
                        log.Trace($@"[{LoggingRules.Progress}] Percentage: {x.EventArgs.ProgressPercentage} on node [{node.NodeId}]", @"D:\agents\buildagent01.2\_work\50\s\CSDK\ProductCommunication\Adapter\Torronix.Apis.ProductCommunication.Adapter.J1587\J1587ParameterReaderAdapter.cs", @"SetupSubscriptions", 80);
                    }

                    // Progress events without parameters only advance progress. A batch of, say,
                    // three IParameters yields one ParameterReaderNodeResponseBase holding three
                    // converted Parameters.
                    if (x.EventArgs.Parameters != null)
                    {
                        var parameterResults = GetParameterResults(x.EventArgs.Parameters);
                        log.Debug($"Received {parameterResults.Count} parameters: [{ string.Join(", ", parameterResults.Select(y => y.ParameterCode))}] on node [{node.NodeId}]", @"D:\agents\buildagent01.2\_work\50\s\CSDK\ProductCommunication\Adapter\Torronix.Apis.ProductCommunication.Adapter.J1587\J1587ParameterReaderAdapter.cs", @"SetupSubscriptions", 85);
                        OnNext(new ParameterReaderNodeResponseBase(node, parameterResults));
                    }
                }
                catch (Exception e)
                {
                    log.Error($"Failed to get parameter results. {e}", @"D:\agents\buildagent01.2\_work\50\s\CSDK\ProductCommunication\Adapter\Torronix.Apis.ProductCommunication.Adapter.J1587\J1587ParameterReaderAdapter.cs", @"SetupSubscriptions", 92);
                    // A conversion failure ends the stream with the raw exception. ExecuteAsync's
                    // catch, by contrast, maps its exception through GetExceptionFromApciError.
                    OnError(e);
                }
            }, x => OnError(x));

            // ParameterRequest event handlers for the asynchronous completion
            completedSubscription = Observable.FromEventPattern<ParameterRequestAsyncCompletedEvent, IParameterRequestAsyncCompletedArgs>(
                h => ParameterRequest.AsyncOpCompleted += h,
                h => ParameterRequest.AsyncOpCompleted -= h).Subscribe(x =>
                {
                    // An error on completion ends the stream and apciSubject with an error, and no
                    // parameter error responses are emitted.
                    if (x.EventArgs.Error != null)
                    {
                        log.Error($"APCI return Error on completed event on node [{node.NodeId}]", @"D:\agents\buildagent01.2\_work\50\s\CSDK\ProductCommunication\Adapter\Torronix.Apis.ProductCommunication.Adapter.J1587\J1587ParameterReaderAdapter.cs", @"SetupSubscriptions", 110);
                        log.Trace($@"[{LoggingRules.Completed}] {nameof(J1587ParameterReaderAdapter)} Error", @"D:\agents\buildagent01.2\_work\50\s\CSDK\ProductCommunication\Adapter\Torronix.Apis.ProductCommunication.Adapter.J1587\J1587ParameterReaderAdapter.cs", @"SetupSubscriptions", 111);
                        // Each target gets its own exception, built from the same APCI error.
                        apciSubject?.OnError(x.EventArgs.Error.GetExceptionFromApciError());
                        OnError(x.EventArgs.Error.GetExceptionFromApciError());
                        // Returning here skips OperationCompleted, so the handlers stay attached
                        // until Dispose or the next ExecuteAsync.
                        return;
                    }

                    // The full result set reaches apciSubject, which is also completed, before any
                    // per-parameter error reaches the adapter stream.
                    apciSubject?.OnNext(x.EventArgs.ParameterResults);
                    apciSubject?.OnCompleted();

                    // Per-parameter errors do not fail the stream. For example, five results with
                    // two errors emit two ParameterErrorResponse items, each built from an entry's
                    // key and value, and the stream then completes normally.
                    if (x.EventArgs.ParameterResults.Errors != null && x.EventArgs.ParameterResults.Errors.Any())
                    {
                        var parameterErrorEntries = new ApciConverterExtensions().GetParameterResultExceptions(x.EventArgs.ParameterResults);
                        foreach (var entry in parameterErrorEntries)
                            OnNext(new ParameterErrorResponse(entry.Key, entry.Value));
                    }

                    var result = x.EventArgs.ParameterResults;
                    log.Trace($@"[{LoggingRules.Completed}] {nameof(J1587ParameterReaderAdapter)} - Received {result?.Count} parameter(s). ", @"D:\agents\buildagent01.2\_work\50\s\CSDK\ProductCommunication\Adapter\Torronix.Apis.ProductCommunication.Adapter.J1587\J1587ParameterReaderAdapter.cs", @"SetupSubscriptions", 128);
                    OperationCompleted();
                }, x =>
                {
                    // Reached only if the event stream itself signals an error, not when a
                    // completed event carries one.
                    log.Error($@"Received error event {x}", @"D:\agents\buildagent01.2\_work\50\s\CSDK\ProductCommunication\Adapter\Torronix.Apis.ProductCommunication.Adapter.J1587\J1587ParameterReaderAdapter.cs", @"SetupSubscriptions", 134);
                    OnError(x);
                });
        }

        /// <summary>
        /// Converts one batch with a fresh parser, attributing each parameter to this adapter's
        /// node only. ToList runs the conversion eagerly, so its exceptions occur inside the
        /// caller's try and Count and the logging use the same list.
        /// </summary>
        private IReadOnlyList<Parameter> GetParameterResults(IList<IParameter> apciParameters)
        {
            var parameterParsing = new ParameterParsing();
            var sourceNodes = new List<Node>() { node };

            return apciParameters.Select(apciParameter => parameterParsing.ConvertFromApci(apciParameter, sourceNodes)).ToList();
        }

        private void OperationCompleted()
        {
            // Detaching before OnCompleted stops a late progress event from emitting after the
            // stream has completed.
            DisposeSubscriptions();
            OnCompleted();
        }

        private void DisposeSubscriptions()
        {
            // Nulling after disposing makes this safe to call repeatedly from setup, completion
            // and Dispose.
            progressSubscription?.Dispose();
            progressSubscription = null;
            completedSubscription?.Dispose();
            completedSubscription = null;
        }

        /// <summary>
        /// Dispose any held resources. Called by Dispose()
        /// </summary>
        protected override void Dispose(bool isCallerDisposeMethod)
        {
            if (alreadyDisposed)
            {
                return;
            }
            // The flag is set before cleanup, so a re-entrant call returns early.
            alreadyDisposed = true; //prevents disposing more than once.  Can easily happen b/c some methods can be called multiple times
            DisposeSubscriptions();
            // The base is always called with true, whatever value this method received.
            base.Dispose(true);
        }
    }
}
