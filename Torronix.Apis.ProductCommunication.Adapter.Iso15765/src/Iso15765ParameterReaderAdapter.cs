/*
 * Wraps one ISO 15765 parameter read request and turns its events into a stream of IResponse
 * messages. ExecuteAsync subscribes to the request's progress and completion events and then
 * starts the request. Progress events only update ProgressStatus and log the codes received, and
 * they emit nothing. On success, the completion event first passes the raw results to the optional
 * apciSubject and completes that subject. It then emits one ParameterReaderNodeResponseBase,
 * followed by one ParameterErrorResponse per failed parameter, and completes the stream. A
 * completion that carries an error ends the stream with that error instead.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.Iso15765
{
    #region References
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Concurrency;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Reactive.Threading.Tasks;
    using System.Threading;
    using Torronix.ApciPlus.Tea2Plus.Entities;
    using Torronix.Apis.Domain.Parameters;
    using Torronix.Apis.Domain.Products;
    using Torronix.Apis.Logging;
    using Torronix.Apis.ProductCommunication.Adapter.Common;
    using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
    using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
    using Torronix.Apis.ProductCommunication.Adapter.Common.Parameters;
    using Torronix.Apis.ProductCommunication.Adapter.Iso15765.Extensions;
    using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
    using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
    using Torronix.Apis.ServicesGateway;
    using Torronix.ApciPlus.Architecture.Commands;
    using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
    using Torronix.ApciPlus.Error;
    using Torronix.ApciPlus.Architecture.Results;




    #endregion

    internal sealed class Iso15765ParameterReaderAdapter : AdapterBase<IParameterReaderAdapter>,
                                                            IParameterReaderAdapter, IDisposable
    {
        private readonly ILog log;

        /// <summary>
        /// Optional subject that receives the raw results once and is then completed, so it serves
        /// a single read; it may be null.
        /// </summary>
        private readonly ISubject<IParameterResults> apciSubject;
        private readonly Node node;

        private bool alreadyDisposed;

        private IParameterRequest ParameterRequest { get; }

        internal Iso15765ParameterReaderAdapter(ILog log, IParameterRequest request,
                                                Node node, ISubject<IParameterResults> apciSubject,
                                                Guid identifier, Guid correlationId,
                                                ProgressStatus progress)
                    : base(new Subject<IResponse>(), progress)
        {
            this.apciSubject = apciSubject;
            // Only the request is null-checked; log, node and apciSubject are stored as given.
            this.ParameterRequest = request ?? throw new ArgumentNullException(nameof(request));

            this.log = log;
            this.node = node;
            this.Identifier = identifier;
            this.CorrelationId = correlationId;
        }

        public Torronix.Apis.Domain.Products.Protocols Protocol => Torronix.Apis.Domain.Products.Protocols.Iso15765;

        public IObservable<IResponse> ExecuteAsync(CancellationToken cancelToken = default, IScheduler subscribeOnScheduler = null)
        {
            log.Trace("Entering");
            // The subscriptions are set up before the request starts so no event raised during the
            // start is lost.
            this.SetupSubscriptions();

            try
            {
                log.Trace($"[{LoggingRules.MessageFlow}] Iso15765ParameterReaderAdapter");
                log.Debug($"Reading parameters on node [{this.node.NodeId}]");
                // Results arrive only through the events, and the return value is not used.
                ParameterRequest.ExecuteAsync(null);

            }
            catch (Exception ex)
            {
                // A synchronous failure becomes the stream's error after conversion by
                // GetExceptionFromApciError, and the observable is still returned.
                this.OnError(ex.GetExceptionFromApciError());
            }

            log.Trace("Leaving");
            return this.AsObservable();
        }



        private void SetupSubscriptions()
        {
            // Parameter request progressed
            Observable.FromEventPattern<ParameterRequestProgressChangedEvent, IParameterRequestProgressChangedArgs>(
                h => this.ParameterRequest.ProgressChanged += h,
                h => this.ParameterRequest.ProgressChanged -= h)
                .Subscribe(x =>
                {
                    // ProgressStatus may be null; progress is logged only when UpdateProgress
                    // returns true.
                    if (this.ProgressStatus != null && this.ProgressStatus.UpdateProgress(x.EventArgs.ProgressPercentage))
                    {
                        this.log.Trace($"[{LoggingRules.Progress}] Percentage: {  x.EventArgs.ProgressPercentage } on node [{ this.node.NodeId }]");
                    }

                    if (x.EventArgs.Parameters != null)
                    {
                        // Partial parameters are converted here only to log their codes and are
                        // not emitted.
                        IReadOnlyList<Parameter> parameters = this.GetParameterResults(x.EventArgs.Parameters);
                        this.log.Debug($"Parameter(s) received: [{string.Join(", ", parameters.Select(y => y.ParameterCode))}] on node [{ this.node.NodeId }]");
                    }
                }, x =>
                {
                    this.OnError(x);
                });

            // Parameter request completed
            Observable.FromEventPattern<ParameterRequestAsyncCompletedEvent, IParameterRequestAsyncCompletedArgs>(
                h => this.ParameterRequest.AsyncOpCompleted += h,
                h => this.ParameterRequest.AsyncOpCompleted -= h)
                .Subscribe(x =>
                {
                    // On error the stream ends without touching apciSubject, so that subject is
                    // neither fed nor completed in this case.
                    if (x.EventArgs.Error != null)
                    {
                        log.Error("APCI return Error on completed event");
                        log.Trace($"[{LoggingRules.Completion}] Iso15765ParameterReaderAdapter Error");
                        this.OnError(x.EventArgs.Error.GetExceptionFromApciError());

                        return;
                    }

                    // By sending OnCompleted we make sure subject don't get overloaded with observers
                    this.apciSubject?.OnNext(x.EventArgs.ParameterResults);
                    // The raw results reach apciSubject before this adapter emits its own
                    // responses.
                    this.apciSubject?.OnCompleted();

                    // Every successful result is converted, and the conversion casts each item to
                    // ITea2PlusParameter.
                    IReadOnlyList<Parameter> parameters = this.GetParameterResults(x.EventArgs.ParameterResults.ToList());

                    // All successfully read parameters for this node go out together in a single
                    // response.
                    this.OnNext(new ParameterReaderNodeResponseBase(this.node, parameters));

                    // Per-parameter failures are reported after the main response, one
                    // ParameterErrorResponse per entry from GetParameterResultExceptions, with its
                    // Key and Value passed through unchanged.
                    if (x.EventArgs.ParameterResults.Errors != null && x.EventArgs.ParameterResults.Errors.Any())
                    {
                        foreach (var errorParameter in x.EventArgs.ParameterResults.GetParameterResultExceptions())
                        {
                            this.OnNext(new ParameterErrorResponse(errorParameter.Key, errorParameter.Value));
                        }
                    }

                    log.Trace($"[{LoggingRules.Completion}] Iso15765ParameterReaderAdapter - Received {parameters?.Count()} parameter(s).");
                    // The stream is completed only after the node response and all error responses
                    // have been emitted.
                    this.OperationCompleted();
                }, x =>
                {
                    this.OnError(x);
                });
        }

        /// <summary>
        /// Transforms apci parameters to parameters object
        /// </summary>
        /// <param name="apciParameters">Apci parameters</param>
        /// <returns>Parameter objects</returns>
        private IReadOnlyList<Parameter> GetParameterResults(IList<Torronix.ApciPlus.Architecture.Entities.IParameter> apciParameters)
        {
            // A new ParameterParsing is created for each item. The cast throws
            // InvalidCastException for any parameter that is not an ITea2PlusParameter, and the
            // ToList makes the result a fully built list.
            return apciParameters.Select(apciParameter =>
                                            new Torronix.Apis.ProductCommunication.Adapter.Common.ParameterParsing().ConvertFromApci((ITea2PlusParameter)apciParameter, new List<Node> { this.node })).ToList();

        }


        /// <summary>
        /// Only forwards to the base OnCompleted.
        /// </summary>
        private void OperationCompleted()
        {
            this.OnCompleted();
        }

        #region Dispose pattern

        protected override void Dispose(bool isCallerDisposeMethod)
        {
            // The guard makes repeated Dispose calls do nothing.
            if (alreadyDisposed)
            {
                return;
            }

            alreadyDisposed = true;
            base.Dispose(true);
        }

        #endregion
    }
}
