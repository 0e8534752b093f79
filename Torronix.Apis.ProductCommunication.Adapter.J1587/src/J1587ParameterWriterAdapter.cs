/*
 * Wraps a parameter-update request as a J1587 parameter-writer adapter and turns the request's
 * progress and completion events into an observable of responses. ExecuteAsync hooks both event
 * subscriptions first. It then either completes at once when there are no parameters or starts the
 * request, and in every case returns the base observable filtered to IResponse. On success the
 * adapter emits one J1587ParameterWriterResult with the written parameter codes, then one
 * ParameterErrorResponse per reported parameter error, then completes. A completion error is
 * instead converted and passed to OnError with no result, and Dispose removes both event
 * subscriptions once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.ParameterUpdate;
using Torronix.ApciPlus.Error;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.SAEJ1587;

namespace Torronix.Apis.ProductCommunication.Adapter.J1587
{
    /// <summary>
    /// Adapter which supports the J1587 parameter writer command
    /// </summary>
    /// <seealso cref="AdapterBase{T}" />
    /// <seealso cref="IParameterWriterAdapter" />
    internal sealed class J1587ParameterWriterAdapter : AdapterBase<IParameterWriterAdapter>, IParameterWriterAdapter
    {
        /// <summary>
        /// Set on the first Dispose call so later calls return without disposing anything again.
        /// </summary>
        private bool alreadyDisposed;
        private readonly IParameterUpdate ParameterRequest;
        private readonly ILog log;
        /// <summary>
        /// This and completedSubscription are replaced on every ExecuteAsync call and released in
        /// Dispose.
        /// </summary>
        private IDisposable progressSubscription;
        private IDisposable completedSubscription;

        /// <summary>
        /// Initializes a new instance of the <see cref="J1587ParameterWriterAdapter"/> class.
        /// </summary>
        /// <param name="log">Specified logging interface.</param>
        /// <param name="request">The request.</param>
        /// <param name="subject">Subject to use.</param>
        /// <param name="identifier">Identifier to assign to request.</param>
        /// <param name="correlationId">CorrelationID to assign to request.</param>
        /// <param name="progress">The progressstatus of this adapter.</param>
        /// <exception cref="ArgumentNullException">request is null</exception>
        internal J1587ParameterWriterAdapter(ILog log, IParameterUpdate request, ISubject<IResponse> subject, Guid identifier, Guid correlationId, ProgressStatus progress)
            : base(subject, progress)
        {
            // Only the request is null-checked here. The log is stored as given and is used by
            // every method, starting with ExecuteAsync's first trace.
            this.ParameterRequest = request ?? throw new ArgumentNullException(nameof(request));
            this.Identifier = identifier;
            this.CorrelationId = correlationId;
            this.log = log;
        }

        /// <summary>
        /// The used communication protocol
        /// </summary>
        public Protocols Protocol => Protocols.J1587;

        /// <summary>
        /// Executes the Request as an asynchronous operation.
        /// </summary>
        /// <param name="cancelToken">Token to attach CancellationToken to the instance so that it can be cancelled later.</param>
        /// <param name="subscribeOnScheduler">The scheduler to use</param>
        /// <returns>
        /// An observable of command responses.
        /// </returns>
        public IObservable<IResponse> ExecuteAsync(CancellationToken cancelToken = default(CancellationToken), IScheduler subscribeOnScheduler = null)
        {
            this.log.Trace("Entering");
            // Must run before ParameterRequest.ExecuteAsync so that a completion event raised
            // right after the request starts still reaches the handlers.
            this.SetupSubscriptions();

            // A null or empty parameter list sends nothing to the request and completes the stream
            // without emitting any result.
            if (this.ParameterRequest.Parameters == null || !this.ParameterRequest.Parameters.Any())
            {
                this.log.Warn("No parameter were send to write");
                this.OperationCompleted();
            }
            else
            {
                try
                {
                    this.log.Trace($"[{LoggingRules.ProtocolRules}] J1587ParameterWriterAdapter");
                    this.log.Trace("TEA2 parameters to update: [" + string.Join(", ", this.ParameterRequest.Parameters) + "]");
                    // The call gets null as its argument, and its outcome is not taken from a
                    // return value. It arrives later through the ProgressChanged and
                    // AsyncOpCompleted events.
                    this.ParameterRequest.ExecuteAsync(null);
                }
                catch (Exception e)
                {
                    // Exceptions thrown while starting the request are not rethrown. They are
                    // converted with GetExceptionFromApciError and reported through OnError, and
                    // the observable is still returned.
                    this.log.Error($"Failed to execute write parameters. {e}");
                    this.OnError(e.GetExceptionFromApciError());
                }
            }

            this.log.Trace("Leaving");
            // Every branch returns this same observable, filtered with OfType to IResponse values.
            return this.AsObservable().OfType<IResponse>();
        }

        private void SetupSubscriptions()
        {
            // Disposing the previous subscriptions lets ExecuteAsync be called again without each
            // event being handled twice.
            this.progressSubscription?.Dispose();
            this.completedSubscription?.Dispose();

            this.progressSubscription = Observable.FromEventPattern<ParameterUpdateProgressChangedEvent, IParameterUpdateProgressChangedArgs>(
                    h => this.ParameterRequest.ProgressChanged += h,
                    h => this.ParameterRequest.ProgressChanged -= h)
                .Subscribe(
                    x =>
                    {
                        // A percentage is logged only when UpdateProgress returns true.
                        if (this.ProgressStatus.UpdateProgress(x.EventArgs.ProgressPercentage))
                        {
                            this.log.Trace($"[{LoggingRules.LocalCommand}] Percentage: {x.EventArgs.ProgressPercentage}");
                        }
                    },
                    x =>
                    {
                        this.OnError(x);
                    });

            this.completedSubscription = Observable.FromEventPattern<ParameterUpdateAsyncCompletedEvent, IParameterUpdateAsyncCompletedArgs>(
                    h => this.ParameterRequest.AsyncOpCompleted += h,
                    h => this.ParameterRequest.AsyncOpCompleted -= h)
                .Subscribe(
                    x =>
                    {
                        // On an error the handler reports it and returns early, so neither a
                        // result nor OnCompleted is emitted for this run.
                        if (x.EventArgs.Error != null)
                        {
                            this.log.Error("APCI return Error on completed event");
                            this.log.Trace($"[{LoggingRules.ProtocolResult}] J1587ParameterWriterAdapter Error");
                            this.OnError(x.EventArgs.Error.GetExceptionFromApciError());
                            return;
                        }

                        // The result is emitted before any per-parameter errors and before
                        // completion. It carries true, an empty parameter list and the codes from
                        // GetSuccessfulWrittenParameters.
                        this.OnNext(
                            new J1587ParameterWriterResult(true, new List<Domain.Parameters.Parameter>(),
                                GetSuccessfulWrittenParameters(x.EventArgs)));

                        // When ResultResults is null, null is passed on, and HandleResultErrors
                        // then emits nothing.
                        this.HandleResultErrors(x.EventArgs.ResultResults?.Errors);

                        this.log.Trace($"[{LoggingRules.ProtocolResult}] J1587ParameterWriterAdapter");
                        this.OperationCompleted();
                    },
                    x =>
                    {
                        this.log.Error("APCI return Error on completed event");
                        this.OnError(x);
                    });
        }

        private void HandleResultErrors(IEnumerable<ParameterException> errors)
        {
            if (errors == null)
            {
                return;
            }

            // The errors are enumerated once into a list, so Count and the loop below work on the
            // same items.
            var errorList = errors.ToList();
            if (errorList.Any())
            {
                this.log.Error($"{errorList.Count} parameter errors are send as ParameterErrorResponse ");

                foreach (var error in errorList)
                {
                    // Each error becomes its own response, keyed by its parameter id code. For
                    // example, three errors yield three ParameterErrorResponse values after the
                    // result.
                    this.OnNext(new ParameterErrorResponse(error.ParameterId.Code, error));
                }
            }
        }

        private static List<string> GetSuccessfulWrittenParameters(IParameterUpdateAsyncCompletedArgs args)
        {
            if (args.ResultResults == null)
            {
                return new List<string>();
            }

            // Only entries that are IParameter contribute a code, and others are skipped. For
            // example, two IParameter entries plus one other object yield a list of two codes.
            return args.ResultResults.OfType<ApciPlus.Architecture.Entities.IParameter>().Select(parameter => parameter.Id.Code).ToList();
        }

        private void OperationCompleted()
        {
            this.OnCompleted();
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources. Can be called multiple times.
        /// </summary>
        /// <param name="isCallerDisposeMethod">True - method call comes from IDisposable.dispose() method,
        /// False - method call comes from destructor</param>
        protected override void Dispose(bool isCallerDisposeMethod)
        {
            if (this.alreadyDisposed)
            {
                // dispose once!
                return;
            }

            this.alreadyDisposed = true;
            this.progressSubscription?.Dispose();
            this.completedSubscription?.Dispose();

            // The base class always receives true, whatever value isCallerDisposeMethod had.
            base.Dispose(true);
        }
    }
}
