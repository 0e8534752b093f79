/*
 * Runs a parameter update request over ISO 15765 and turns its events into a stream of responses.
 * ExecuteAsync first hooks the request's progress and completion events, then starts the request,
 * and returns the adapter itself as an observable of IResponse. Progress events feed the shared
 * ProgressStatus. The completion event either reports an error, or emits a success result followed
 * by one error response per failed parameter and then completes. The two event subscriptions live
 * in fields and are released on completion, on a new ExecuteAsync call, or on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.ParameterUpdate;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.ISO15765;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.ApciPlus.Error;
using System.Reactive.Subjects;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Tea2Plus.Entities;
using ResponseBase = Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.ResponseBase;
using ParameterErrorResponse = Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.ParameterErrorResponse;

namespace Torronix.Apis.ProductCommunication.Adapter.Iso15765
{
    internal sealed class Iso15765ParameterWriterAdapter : AdapterBase<IParameterWriterAdapter>, IParameterWriterAdapter
    {
        private readonly ILog log;
        /// <summary>
        /// Guards Dispose so that a second call does nothing.
        /// </summary>
        private bool alreadyDisposed;
        /// <summary>
        /// Both subscription fields are null whenever no event hooks are attached;
        /// DisposeSubscriptions resets them to null after disposing.
        /// </summary>
        private IDisposable progressSubscription;
        private IDisposable completedSubscription;

        private IParameterUpdate ParameterRequest { get; }

        internal Iso15765ParameterWriterAdapter(
            ILog log,
            IParameterUpdate request,
            ISubject<IResponse> subject,
            Guid identifier,
            Guid correlationId,
            ProgressStatus progress)
            : base(subject, progress, null)
        {
            // A null request fails at construction, while the log is stored without a check.
            ParameterRequest = request ?? throw new ArgumentNullException(nameof(request));

            Identifier = identifier;
            CorrelationId = correlationId;
            this.log = log;
        }

        public Protocols Protocol => Protocols.Iso15765;

        public IObservable<IResponse> ExecuteAsync(CancellationToken cancelToken = new CancellationToken(), IScheduler subscribeOnScheduler = null)
        {
            log.Trace("Entering");

            // Hooks are attached before the request starts, so a completion raised during
            // ParameterRequest.ExecuteAsync is still observed.
            SetupSubscriptions();

            // A null or empty parameter list completes the stream at once, without starting the
            // request or emitting any result.
            if (ParameterRequest.Parameters == null || !ParameterRequest.Parameters.Any())
            {
                log.Warn("No parameter were send to write");
                OperationCompleted();
            }
            else
            {
                try
                {
                    log.Trace($"[{LoggingRules.SequenceDiagram1}] Iso15765ParameterWriterAdapter");
                    log.Trace("TEA2+ parameters to update: [" + String.Join(", ", ParameterRequest.Parameters) + "]");
                    ParameterRequest.ExecuteAsync(null);
                }
                catch (Exception ex)
                {
                    // A synchronous failure when starting the request is converted through
                    // GetExceptionFromApciError and reported through OnError instead of being
                    // thrown to the caller.
                    OnError(ex.GetExceptionFromApciError());
                }
            }

            log.Trace("Leaving");
            return this.AsObservable().OfType<IResponse>();
        }

        private void SetupSubscriptions()
        {
            DisposeSubscriptions();
            progressSubscription = Observable.FromEventPattern<ParameterUpdateProgressChangedEvent, IParameterUpdateProgressChangedArgs>(
                h => ParameterRequest.ProgressChanged += h,
                h => ParameterRequest.ProgressChanged -= h)
                .Subscribe(x =>
                {
                    // The percentage is logged only when UpdateProgress returns true.
                    if (ProgressStatus.UpdateProgress(x.EventArgs.ProgressPercentage))
                    {
                        log.Trace($"[{LoggingRules.SequenceDiagram2}] Percentage: {x.EventArgs.ProgressPercentage}");
                    }
                }, x => OnError(x));

            completedSubscription = Observable.FromEventPattern<ParameterUpdateAsyncCompletedEvent, IParameterUpdateAsyncCompletedArgs>(
                h => ParameterRequest.AsyncOpCompleted += h,
                h => ParameterRequest.AsyncOpCompleted -= h)
                .Subscribe(x =>
                {
                    // An error in the completion args emits no result and no per-parameter errors.
                    // OperationCompleted is not called on this path, so the hooks stay attached
                    // until Dispose or the next ExecuteAsync.
                    if (x.EventArgs.Error != null)
                    {
                        log.Error("APCI return Error on completed event");
                        log.Trace($"[{LoggingRules.EverythingOperationFlow}] Iso15765ParameterWriterAdapter Error");
                        OnError(x.EventArgs.Error.GetExceptionFromApciError());
                    }
                    else
                    {
                        // The success result carries an empty parameter list as its second
                        // argument and the codes of the written parameters as its third.
                        OnNext(new Iso15765ParameterWriterResult(true, new List<Domain.Parameters.Parameter>(), GetSuccessfulWrittenParameters(x.EventArgs)));

                        // Per-parameter errors are emitted after the success result and before
                        // completion.
                        HandleResultErrors(x.EventArgs.ResultResults?.Errors);

                        log.Trace($"[{LoggingRules.EverythingOperationFlow}] Iso15765ParameterWriterAdapter");
                        OperationCompleted();
                    }
                }, x => OnError(x));
        }

        private void HandleResultErrors(IEnumerable<ParameterException> errors)
        {
            if (errors == null)
            {
                return;
            }

            // The errors are materialised once, so Any and foreach do not enumerate the source
            // twice.
            var exceptions = errors.ToList();
            if (exceptions.Any())
            {
                foreach (var exception in exceptions)
                {
                    // Each error is reported separately, keyed by the code of its parameter id.
                    OnNext(new ParameterErrorResponse(exception.ParameterId.Code, exception));
                }
            }
        }

        private static List<string> GetSuccessfulWrittenParameters(IParameterUpdateAsyncCompletedArgs args)
        {
            if (args.ResultResults == null)
            {
                return new List<string>();
            }

            // Only entries that are ITea2PlusParameter are counted. For example, results holding
            // two such parameters with codes "P1" and "P2" plus one other entry yield ["P1",
            // "P2"].
            return args.ResultResults
                .OfType<ITea2PlusParameter>()
                .Select(parameter => parameter.Id.Code)
                .ToList();
        }

        private void OperationCompleted()
        {
            OnCompleted();
            // The hooks are detached after completion is signalled, even when this runs from
            // inside the completion handler.
            DisposeSubscriptions();
        }

        private void DisposeSubscriptions()
        {
            progressSubscription?.Dispose();
            progressSubscription = null;
            completedSubscription?.Dispose();
            completedSubscription = null;
        }

        protected override void Dispose(bool isCallerDisposeMethod)
        {
            if (alreadyDisposed)
            {
                return;
            }

            alreadyDisposed = true;

            DisposeSubscriptions();
            // The base always receives true, whatever isCallerDisposeMethod holds, and only on the
            // first call because of the alreadyDisposed guard.
            base.Dispose(true);
        }
    }
}
