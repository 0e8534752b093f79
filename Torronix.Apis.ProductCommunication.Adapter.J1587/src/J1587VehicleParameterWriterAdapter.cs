/*
 * Writes parameters to a vehicle through an APCI IVehicleParameterUpdate request and reports the
 * outcome as an observable stream of responses. ExecuteAsync first attaches Rx subscriptions to
 * the request's ProgressChanged and AsyncOpCompleted events, then starts the request. The
 * completion handler turns the APCI result into a J1587ParameterWriterResult, per-parameter error
 * responses and then the validation errors given at construction, before completing the stream.
 * With no parameters the request is never started and the adapter sends the validation errors and
 * completes by itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Adapter.J1587.Extensions;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.SAEJ1587;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.ParameterUpdate;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Tea2;

namespace Torronix.Apis.ProductCommunication.Adapter.J1587
{
    /// <summary>
    /// The OnNext, OnError and OnCompleted calls made here come from AdapterBase and surface on the
    /// observable that ExecuteAsync returns.
    /// </summary>
    internal sealed class J1587VehicleParameterWriterAdapter : 
        AdapterBase<IParameterWriterAdapter>,
        IParameterWriterAdapter
    {
        private bool alreadyDisposed;
        private readonly IEnumerable<Node> nodes;
        private readonly ILog log;
        private readonly IVehicleParameterUpdate ParameterUpdateRequest;
        /// <summary>
        /// Validation failures gathered before this adapter was built; null and empty both mean
        /// none, and they are sent either on the empty-request path or after the APCI result
        /// errors.
        /// </summary>
        private readonly List<Exception> invalidParameters;
        /// <summary>
        /// Both subscriptions are replaced on each ExecuteAsync and released in Dispose, which
        /// detaches their handlers from the request's events.
        /// </summary>
        private IDisposable progressSubscription;
        private IDisposable completedSubscription;

        internal J1587VehicleParameterWriterAdapter(
            ILog log,
            IVehicleParameterUpdate request, 
            ISubject<IResponse> subject, 
            IEnumerable<Node> nodes, 
            Guid identifier, 
            Guid correlationId,
            ProgressStatus progress,
            List<Exception> invalidParameters = null)
            : base(subject, progress)
        {
            ParameterUpdateRequest = request ?? throw new ArgumentNullException(nameof(request));
            Identifier = identifier;
            CorrelationId = correlationId;
            this.nodes = nodes;
            this.invalidParameters = invalidParameters;
            this.log = log;
        }

        public Protocols Protocol => Protocols.J1587;

        public IObservable<IResponse> ExecuteAsync(CancellationToken cancelToken = new CancellationToken(), IScheduler subscribeOnScheduler = null)
        {
            log.Trace("Entering");
            // Subscriptions must exist before the request is started, because a completion event
            // raised with no handler attached would be lost and the stream would never complete.
            SetupSubscriptions();
            if (ParameterUpdateRequest.Parameters == null || ParameterUpdateRequest.Parameters.Any() == false)
            {
                log.Warn("No parameter were send to write");
                SendParameterErrorResponse();
                OperationCompleted();       // no parameters, then call the async method will trigger a 'AsyncOpCompleted' event, skip the call and report ourselves to trigger the event
            }
            else
            {
                try
                {
                    log.Trace($"[{LoggingRules.LifeCycle}] J1587VehicleParameterWriterAdapter");
                    ParameterUpdateRequest.ExecuteAsync();
                }
                catch (Exception e)
                {
                    log.Error($"Failed to execute write parameters. {e}");
                    // An exception thrown while starting the request becomes the stream's error
                    // through GetExceptionFromApciError.
                    OnError(e.GetExceptionFromApciError());
                }
            }
            log.Trace("Leaving");
            return this.AsObservable().OfType<IResponse>();
        }

        private void SetupSubscriptions()
        {
            // Disposing the earlier subscriptions first keeps a repeated ExecuteAsync from
            // attaching a second set of handlers that would report every event twice.
            progressSubscription?.Dispose();
            completedSubscription?.Dispose();

            // Progress percentages go to ProgressStatus, and a trace line is written only when
            // UpdateProgress returns true.
            progressSubscription = Observable.FromEventPattern<VehicleParameterUpdateProgressChangedEvent, IVehicleParameterUpdateProgressChangedArgs>(
                    h => { ParameterUpdateRequest.ProgressChanged += h; },
                    h => { ParameterUpdateRequest.ProgressChanged -= h; })
                .Subscribe(x =>
                    {
                        // Trigger progress
                        if (ProgressStatus.UpdateProgress(x.EventArgs.ProgressPercentage))
                        {
                            log.Trace($"[{LoggingRules.Progress}] Percentage: {x.EventArgs.ProgressPercentage}");
                        }
                    },
                    x =>
                    {
                        OnError(x);
                    });
            
            completedSubscription = Observable.FromEventPattern<VehicleUpdateAsyncCompletedEvent, IVehicleUpdateAsyncCompletedEventArgs>(
                    h => { ParameterUpdateRequest.AsyncOpCompleted += h; },
                    h => { ParameterUpdateRequest.AsyncOpCompleted -= h; })
                .Subscribe(x =>
                    {
                        // A non-null Error ends the stream with that error, and then no writer
                        // result, parameter errors or validation errors are sent.
                        if (x.EventArgs.Error != null)
                        {
                            log.Error($"APCI returned Error in J1587VehicleParameterWriterAdapter: {x}");
                            log.Trace($"[{LoggingRules.PrimaryPlatformState}] J1587VehicleParameterWriterAdapter");
                            OnError(x.EventArgs.Error.GetExceptionFromApciError());
                        }
                        else
                        {
                            // On success the order is fixed: the writer result, then one
                            // ParameterErrorResponse per APCI parameter error, then the
                            // construction-time validation errors, then completion.
                            OnNext(new J1587ParameterWriterResult(true, GetParametersToReport(x.EventArgs), GetSuccessfulWrittenParameters(x.EventArgs)));
                            HandleResultErrors(x.EventArgs.Result?.Errors);
                            log.Trace($"[{LoggingRules.PrimaryPlatformState}] J1587VehicleParameterWriterAdapter");
                            OperationCompleted();
                        }
                    },
                    x =>
                    {
                        log.Error("APCI return Error on completed event");
                        OnError(x);
                    });
        }

        private void HandleResultErrors(IEnumerable<ParameterException> errors)
        {
            // A null error list returns here, after the validation errors from construction are
            // sent.
            if (errors == null) // should be Empty but maybe there's a bug in APCI so its better to be safe then sorry
            {
                SendParameterErrorResponse();
                return;
            }

            var resultErrors = errors.ToList();

            if (resultErrors.Any())
            {
                log.Warn($"{resultErrors.Count} parameter errors are send as ParameterErrorResponse ");
                foreach (var e in resultErrors)
                {
                    // Each APCI error is keyed by its parameter's code, so two errors for one
                    // parameter yield two responses with the same code.
                    OnNext(new ParameterErrorResponse(e.ParameterId.Code, e));
                }
            }

            SendParameterErrorResponse();
        }

        private void SendParameterErrorResponse()
        {
            if ( this.invalidParameters == null || this.invalidParameters.Any() == false)
            {
                return;
            }

            log.Warn($"{this.invalidParameters.Count} invalid parameters are send as ParameterValidationException ");
            foreach (var e in this.invalidParameters)
            {
                // A code is read only from a ParameterValidationException; any other exception in
                // the list is still sent, with a null code.
                OnNext(new ParameterErrorResponse((e as Common.Exceptions.ParameterValidationException)?.ParameterCode, e));
            }
        }

        /// <summary>
        /// Collects the code of every IParameter in the result, whatever its level; a null result
        /// gives an empty list.
        /// </summary>
        private static List<string> GetSuccessfulWrittenParameters(IVehicleUpdateAsyncCompletedEventArgs args)
        {
            if (args.Result == null)
            {
                return new List<string>();
            }

            return args.Result
                .OfType<IParameter>()
                .Select(parameter => parameter.Id.Code)
                .ToList();
        }

        /// <summary>
        /// Reports only level-3 AddressParameter entries, each converted together with the nodes
        /// whose id, converted to a byte, equals the Mid of one of its source nodes; for example, a
        /// node with id 128 is attached when a source node's Mid is 128, and a parameter with null
        /// SourceNodes gets no nodes. The Select is deferred, so conversion runs only when the
        /// result is enumerated, and at that point a node id outside 0–255 makes Convert.ToByte
        /// throw, as does a source node that is not an ITea2NodeId in the cast.
        /// </summary>
        private IEnumerable<Parameter> GetParametersToReport(IVehicleUpdateAsyncCompletedEventArgs args)
        {
            if (args.Result == null)
            {
                return new List<Parameter>();
            }

            return args.Result
                .OfType<AddressParameter>()
                .Where(parameter => parameter.Level == 3)
                .Select(parameter =>
                {
                    ApciPlus.Tea2.AddressParameter apAdressParameter = parameter;
                    return new ParameterParsing().ConvertFromApci(apAdressParameter, nodes?.Where(node => parameter.SourceNodes != null && parameter.SourceNodes.Any(sourceNode => ((ITea2NodeId)sourceNode).Mid == Convert.ToByte(node.NodeId.Id))));
                });
        }

        private void OperationCompleted()
        {
            OnCompleted();
        }

        protected override void Dispose(bool isCallerDisposeMethod)
        {
            // The flag makes repeated Dispose calls no-ops; the first call detaches both event
            // subscriptions before the base class disposes, always with true.
            if (this.alreadyDisposed)
            {
                return;
            }

            this.alreadyDisposed = true;
            progressSubscription?.Dispose();
            completedSubscription?.Dispose();
            base.Dispose(true);
        }
    }

}
