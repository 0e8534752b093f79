/*
 * Reads vehicle parameters through a request object and publishes the results as IResponse items.
 * ExecuteAsync attaches handlers to the request's progress and completion events and then starts
 * the request. Each progress event updates ProgressStatus. When the event carries parameters, they
 * are converted to domain Parameter objects, with this adapter's source nodes matched by physical
 * address, and emitted as one Iso15765ParameterReaderResponse. The completion event either ends
 * the stream with the converted error, or forwards the raw results to the optional apciSubject,
 * emits one ParameterErrorResponse per parameter error, detaches both handlers and completes.
 * Dispose detaches both handlers as well, and it runs only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Adapter.Iso15765.Extensions;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.ISO15765;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Parameter = Torronix.Apis.Domain.Parameters.Parameter;

namespace Torronix.Apis.ProductCommunication.Adapter.Iso15765
{
    /// <summary>
    /// Sends parameter requests to Iso15765 adapter
    /// </summary>
    internal sealed class Iso15765VehicleParameterReaderAdapter : AdapterBase<IVehicleParameterReaderAdapter>, IVehicleParameterReaderAdapter
    {
        /// <summary>
        /// Guards Dispose so that a second call returns without disposing anything again.
        /// </summary>
        private bool alreadyDisposed;

        private IDisposable progressSubscription;

        private IDisposable completedSubscription;

        private readonly ILog log;

        /// <summary>
        /// Set only by the second constructor. Otherwise it stays null, and the ?. calls on
        /// completion skip it.
        /// </summary>
        private readonly ISubject<IParameterResults> apciSubject;

        internal IVehicleParameterRequest parameterRequest;

        private readonly List<Node> sourceNodes;

        /// <summary>
        /// The request is required and throws ArgumentNullException when null. A null node list is
        /// passed to the base as is but stored here as an empty list.
        /// </summary>
        internal Iso15765VehicleParameterReaderAdapter(ILog log, IVehicleParameterRequest request,
            Guid identifier, Guid correlationId, ProgressStatus progress, List<Node> sourceNodes = null)
            : base(new Subject<IResponse>(), progress, sourceNodes)
        {
            parameterRequest = request ?? throw new ArgumentNullException(nameof(request));
            this.log = log;
            Identifier = identifier;
            CorrelationId = correlationId;
            // Using an empty list means the node filter yields no nodes rather than a null
            // sequence.
            this.sourceNodes = sourceNodes ?? new List<Node>();
        }

        /// <summary>
        /// To be used for mocking tea2plus request
        /// </summary>
        /// <param name="log"></param>
        /// <param name="request"></param>
        /// <param name="apciSubject"></param>
        /// <param name="identifier"></param>
        /// <param name="correlationId"></param>
        /// <param name="progress"></param>
        /// <param name="sourceNodes"></param>
        internal Iso15765VehicleParameterReaderAdapter(ILog log, IVehicleParameterRequest request,
            ISubject<IParameterResults> apciSubject,
            Guid identifier, Guid correlationId, ProgressStatus progress, List<Node> sourceNodes = null)
            : this(log, request, identifier, correlationId, progress, sourceNodes)
        {
            this.apciSubject = apciSubject;
        }

        public Protocols Protocol => Protocols.Iso15765;

        public IObservable<IResponse> ExecuteAsync(CancellationToken cancelToken = default,
            System.Reactive.Concurrency.IScheduler subscribeOnScheduler = null)
        {
            this.log.Trace("Entering");
            SetupSubscriptions();

            try
            {
                this.log.Trace($"[{LoggingRules.DebugMedium}] Iso15765VehicleParameterReaderAdapter");
                // The request is started with a null argument after the handlers are attached, so
                // early events are not lost.
                parameterRequest.ExecuteAsync(null);
            }
            catch (Exception ex)
            {
                // A synchronous failure at start ends the stream with the exception converted by
                // GetExceptionFromApciError.
                OnError(ex.GetExceptionFromApciError());
            }

            this.log.Trace("Leaving");
            // OfType<IResponse> passes every item through unchanged and only gives the stream its
            // IResponse type.
            return this.AsObservable().OfType<IResponse>();
        }

        private void SetupSubscriptions()
        {
            progressSubscription = Observable
                .FromEventPattern<ParameterRequestProgressChangedEvent, IParameterRequestProgressChangedArgs>(
                    handler => parameterRequest.ProgressChanged += handler,
                    handler => parameterRequest.ProgressChanged -= handler).
                Subscribe(x =>
                {
                    // Any conversion failure inside this handler, such as a failed cast in
                    // GetParameterResults, is logged and ends the stream through OnError.
                    try
                    {
                        if (ProgressStatus.UpdateProgress(x.EventArgs.ProgressPercentage))
                            this.log.Trace($"[{LoggingRules.DebugLow}] Percentage: {x.EventArgs.ProgressPercentage}");

                        // Progress events without parameters only update progress. Those with
                        // parameters produce one response that holds every parameter in the event.
                        if (x.EventArgs.Parameters != null)
                        {
                            var parameterResults = GetParameterResults(x.EventArgs.Parameters);
                            this.log.Info("Parameter(s) received: " + string.Join(", ", parameterResults.Select(c => c.ParameterCode)));
                            OnNext(new Iso15765ParameterReaderResponse(parameterResults));
                        }
                    }
                    catch (Exception e)
                    {
                        this.log.Error($"Failed to get parameter results. {e}");
                        OnError(e);
                    }
                },
                    x => OnError(x));

            completedSubscription = Observable
                .FromEventPattern<ParameterRequestAsyncCompletedEvent, IParameterRequestAsyncCompletedArgs>(
                    handler => parameterRequest.AsyncOpCompleted += handler,
                    handler => parameterRequest.AsyncOpCompleted -= handler).
                Subscribe(x =>
                {
                    // A non-null Error means the whole request failed. The stream ends with the
                    // converted exception, and no results, error responses or completion follow.
                    if (x.EventArgs.Error != null)
                    {
                        this.log.Error("APCI return Error on completed event");
                        this.log.Trace($"[{LoggingRules.DebugHigh}] Iso15765VehicleParameterReaderAdapter Error");
                        OnError(x.EventArgs.Error.GetExceptionFromApciError());
                        return;
                    }

                    // The raw results go to apciSubject, which is then completed, before any error
                    // responses are emitted.
                    apciSubject?.OnNext(x.EventArgs.ParameterResults);
                    apciSubject?.OnCompleted();

                    // Skipped when Errors is null or empty. For example, two parameter errors, one
                    // of them an AdapterConnectionException, yield two ParameterErrorResponse
                    // items and one OnError call.
                    if (x.EventArgs.ParameterResults.Errors != null && x.EventArgs.ParameterResults.Errors.Any())
                    {
                        var errors = x.EventArgs.ParameterResults.GetParameterResultExceptions();
                        foreach (var error in errors)
                        {
                            OnNext(new ParameterErrorResponse(error.Key, error.Value));

                            // A connection failure is also raised as a stream error, in addition
                            // to the error response already emitted for it.
                            if (error.Value is AdapterConnectionException)
                            {
                                OnError(error.Value);
                            }
                        }
                    }

                    this.log.Trace($"[{LoggingRules.DebugHigh}] Iso15765VehicleParameterReaderAdapter");
                    OperationCompleted();
                },
                x => OnError(x));
        }

        /// <summary>
        /// Converts each parameter with its own ParameterParsing instance. Every parameter must
        /// implement ITea2PlusParameter, or the cast throws.
        /// </summary>
        private IReadOnlyList<Parameter> GetParameterResults(IList<IParameter> tea2PlusParameters)
        {
            return tea2PlusParameters.Select(
                tea2PlusParameter =>
                {
                    var parameterParsing = new ParameterParsing();
                    var tea2PlusParameterT = (ITea2PlusParameter)tea2PlusParameter;

                    // A node of this adapter is passed on only if the parameter's source nodes
                    // include an ITea2PlusNodeId with the same PhysicalAddress. For example, with
                    // adapter nodes at 0x10 and 0x20 and a parameter sourced from 0x20, only the
                    // 0x20 node is passed.
                    return parameterParsing.ConvertFromApci(tea2PlusParameterT,
                        sourceNodes?.Where(
                            node => tea2PlusParameter.SourceNodes != null &&
                            tea2PlusParameter.SourceNodes.OfType<ITea2PlusNodeId>().Any(
                                sourceNode => sourceNode.PhysicalAddress == node.PhysicalAddress)));
                }).ToList();
        }

        /// <summary>
        /// Both handlers are detached before completion, so no later event can emit items after
        /// OnCompleted.
        /// </summary>
        private void OperationCompleted()
        {
            progressSubscription?.Dispose();
            completedSubscription?.Dispose();
            OnCompleted();
        }

        /// <summary>
        /// Detaches both event handlers before the base class disposes its own resources.
        /// </summary>
        protected override void Dispose(bool isCallerDisposeMethod)
        {
            if (alreadyDisposed)
                return;

            alreadyDisposed = true;
            progressSubscription?.Dispose();
            completedSubscription?.Dispose();
            base.Dispose(true);
        }
    }
}
