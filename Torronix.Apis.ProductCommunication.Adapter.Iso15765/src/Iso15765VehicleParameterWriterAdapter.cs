/*
 * Runs an IVehicleParameterUpdate and reports its outcome as a stream of IResponse values.
 * ExecuteAsync subscribes to the request's progress and completion events before starting it. The
 * completion handler then emits, in order, one Iso15765ParameterWriterResult, the device's
 * per-parameter errors, and the invalid parameters given at construction, and then completes the
 * stream. An APCI error goes to OnError instead. With no parameters to write, the request is never
 * started: only the invalid parameters are emitted before completion.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.Iso15765
{
    using Common;
    using Common.Interfaces.VehicleAdapter;
    using Extensions;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Threading;
    using Torronix.ApciPlus.Architecture.Commands;
    using Torronix.ApciPlus.Architecture.Commands.ParameterUpdate;
    using Torronix.ApciPlus.Error;
    using Torronix.ApciPlus.Tea2Plus.Entities;
    using Torronix.Apis.Domain.Parameters;
    using Torronix.Apis.Domain.Products;
    using Torronix.Apis.Logging;
    using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;
    using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
    using Torronix.Apis.ProductCommunication.Infrastructure.Messages.ISO15765;
    using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
    using ProgressStatus = Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.ProgressStatus;

    internal sealed class Iso15765VehicleParameterWriterAdapter : AdapterBase<IParameterWriterAdapter>, IParameterWriterAdapter
    {
        private bool alreadyDisposed;
        private readonly List<Node> nodes;
        private readonly IVehicleParameterUpdate parameterRequest;
        /// <summary>
        /// These exceptions are collected before the adapter exists and reported as
        /// ParameterErrorResponse values. They are sent after the device errors, or on their own
        /// when nothing is written. A null list is tolerated when sending.
        /// </summary>
        private readonly List<Exception> invalidParameters;
        private readonly ILog log;

        /// <summary>
        /// This overload delegates with a new empty list, so only the device's own errors can be
        /// reported.
        /// </summary>
        internal Iso15765VehicleParameterWriterAdapter(
            ILog log,
            IVehicleParameterUpdate request,
            ISubject<IResponse> subject,
            List<Node> nodes,
            Guid identifier,
            Guid correlationId,
            ProgressStatus progress) : this(
                log,
                request,
                subject,
                nodes,
                identifier,
                correlationId,
                new List<Exception>(),
                progress)
        {
        }

        internal Iso15765VehicleParameterWriterAdapter(
            ILog log,
            IVehicleParameterUpdate request,
            ISubject<IResponse> subject,
            List<Node> nodes,
            Guid identifier,
            Guid correlationId,
            List<Exception> invalidParameters,
            ProgressStatus progress) : base(subject, progress)
        {
            // Only the request is null-checked. The nodes list may be null, since
            // GetParametersToReport reads it through a null-conditional.
            this.parameterRequest = request ?? throw new ArgumentNullException(nameof(request));
            this.Identifier = identifier;
            this.CorrelationId = correlationId;
            this.nodes = nodes;
            this.invalidParameters = invalidParameters;
            this.log = log;
        }

        public Torronix.Apis.Domain.Products.Protocols Protocol => Protocols.Iso15765;

        public IObservable<IResponse> ExecuteAsync(CancellationToken cancelToken = default(CancellationToken), System.Reactive.Concurrency.IScheduler subscribeOnScheduler = null)
        {
            log.Trace("Entering");

            // The subscriptions must exist before the request starts; a completion event raised
            // before subscribing would otherwise be lost and the stream would never end.
            this.SetupSubscriptions();

            // A null or empty parameter set skips the device call entirely. The stream still
            // completes, carrying only the invalid parameters, if there are any.
            if (this.parameterRequest.Parameters == null || !this.parameterRequest.Parameters.Any())
            {
                log.Warn("No parameter were send to write");
                this.SendParameterErrorResponse();
                this.OperationCompleted();
            }
            else
            {
                try
                {
                    log.Trace($"[{LoggingRules.IN}] {nameof(Iso15765VehicleParameterWriterAdapter)}");
                    // The outcome doesn't come back from this call; it arrives later through the
                    // AsyncOpCompleted handler set up in SetupSubscriptions.
                    this.parameterRequest.ExecuteAsync();
                }
                catch (Exception exception)
                {
                    // Exceptions thrown while starting the request are converted from APCI errors
                    // and end the stream through OnError.
                    this.OnError(exception.GetExceptionFromApciError());
                }
            }

            log.Trace("Leaving");

            // OfType narrows the base stream to IResponse for callers.
            return this.AsObservable().OfType<IResponse>();
        }

        private void SetupSubscriptions()
        {
            Observable.FromEventPattern<VehicleParameterUpdateProgressChangedEvent, IVehicleParameterUpdateProgressChangedArgs>(
                           x => this.parameterRequest.ProgressChanged += x, x => this.parameterRequest.ProgressChanged -= x)
                .Subscribe(
                    x =>
                    {
                        // The percentage is traced only when UpdateProgress returns true.
                        if (ProgressStatus.UpdateProgress(x.EventArgs.ProgressPercentage))
                        {
                            log.Trace($"[{LoggingRules.Device}]Percentage: {x.EventArgs.ProgressPercentage}");
                        }
                    },
                    x => this.OnError(x));

            Observable.FromEventPattern<VehicleUpdateAsyncCompletedEvent, IVehicleUpdateAsyncCompletedEventArgs>(
                    x => this.parameterRequest.AsyncOpCompleted += x, x => this.parameterRequest.AsyncOpCompleted -= x)
                .Subscribe(
                x =>
                    {
                        // On an APCI error the stream ends with OnError. No result, device errors
                        // or invalid parameters are emitted, and OperationCompleted isn't called.
                        if (x.EventArgs.Error != null)
                        {
                            log.Error("APCI return Error on completed event");
                            log.Trace($"[{LoggingRules.OUT}] {nameof(Iso15765VehicleParameterWriterAdapter)} Error");

                            this.OnError(x.EventArgs.Error.GetExceptionFromApciError());
                        }
                        else
                        {
                            log.Trace("APCI parameter writer request completed");
                            // The result comes first, so subscribers see the written and reported
                            // parameters before any per-parameter error. Completion comes last,
                            // after the errors.
                            this.OnNext(new Iso15765ParameterWriterResult(
                                true,
                                this.GetParametersToReport(x.EventArgs),
                                GetSuccessfulWrittenParameters(x.EventArgs)));

                            // A null Result passes null errors here, which still leads to the
                            // invalid parameters being sent.
                            this.HandleResultErrors(x.EventArgs.Result?.Errors);
                            log.Trace($"[{LoggingRules.OUT}] {nameof(Iso15765VehicleParameterWriterAdapter)}");

                            this.OperationCompleted();
                        }
                    },
                    x => this.OnError(x));
        }

        /// <summary>
        /// A null or empty error list emits no device errors; the invalid parameters passed at
        /// construction are still sent.
        /// </summary>
        private void HandleResultErrors(IEnumerable<ParameterException> errors)
        {
            // A null error list still sends the invalid parameters, so they are reported in every
            // successful completion.
            if (errors == null)
            {
                this.SendParameterErrorResponse();
                return;
            }

            // The list is built once, so the errors are enumerated a single time for both the
            // check and the loop.
            var parameterErrors = errors.ToList();

            if (parameterErrors.Any())
            {
                foreach (var item in parameterErrors)
                {
                    // Each device error is keyed by its parameter's code, which lets a subscriber
                    // match it to the written parameter.
                    this.OnNext(new ParameterErrorResponse(item.ParameterId.Code, item));
                }
            }

            this.SendParameterErrorResponse();
        }

        private void SendParameterErrorResponse()
        {
            // This count is logged even when the list is null or empty, before the early return.
            log.Warn($"{this.invalidParameters?.Count} invalid parameters are send as ParameterValidationException ");

            if (this.invalidParameters == null || !this.invalidParameters.Any())
            {
                return;
            }

            foreach (var item in this.invalidParameters)
            {
                // Items that aren't ParameterValidationException get a null parameter code but are
                // still sent.
                this.OnNext(new ParameterErrorResponse(
                    (item as ParameterValidationException)?.ParameterCode,
                    item));
            }
        }

        /// <summary>
        /// Only ITea2PlusParameter entries flagged IsMonitorable are reported. Each one is paired
        /// with the nodes whose PhysicalAddress matches any of its source nodes. Null SourceNodes
        /// yields no nodes, and a null nodes list passes null. The query is deferred, so it runs
        /// when the result's consumer enumerates it.
        /// </summary>
        private IEnumerable<Parameter> GetParametersToReport(IVehicleUpdateAsyncCompletedEventArgs args)
        {
            if (args.Result == null)
            {
                return new List<Parameter>();
            }

            return
                args.Result.OfType<ITea2PlusParameter>()
                    .Where(parameter => parameter.PolicyFlags.HasFlag(PolicyFlags.IsMonitorable))
                    .Select(parameter => new ParameterParsing().ConvertFromApci(
                        parameter,
                        nodes?.Where(node =>
                            parameter.SourceNodes != null
                            && parameter.SourceNodes.Any(sourceNode => sourceNode.PhysicalAddress == node.PhysicalAddress))));
        }

        /// <summary>
        /// Unlike the reported list, this one isn't filtered by monitorability. For example, a
        /// result with three ITea2PlusParameter entries, one of them monitorable, reports one
        /// parameter but lists three codes as written.
        /// </summary>
        private static List<string> GetSuccessfulWrittenParameters(IVehicleUpdateAsyncCompletedEventArgs args)
        {
            if (args.Result == null)
            {
                return new List<string>();
            }

            return args.Result.OfType<ITea2PlusParameter>().Select(parameter => parameter.Id.Code).ToList();
        }

        private void OperationCompleted()
        {
            this.OnCompleted();
        }

        /// <summary>
        /// The alreadyDisposed guard turns repeated Dispose calls into no-ops. The base is always
        /// called with true, whatever isCallerDisposeMethod is.
        /// </summary>
        protected override void Dispose(bool isCallerDisposeMethod)
        {
            if (this.alreadyDisposed)
            {
                return;
            }

            this.alreadyDisposed = true;

            // Call dispose on base class
            base.Dispose(true);
        }
    }
}
