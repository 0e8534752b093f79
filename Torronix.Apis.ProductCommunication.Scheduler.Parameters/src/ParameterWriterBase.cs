/*
 * Filters scheduler responses down to those of one request and routes them to an observer.
 * Warnings, parameter errors and progress are forwarded, and an error response ends the observer
 * with an error. Responses that also match the request's Identifier are handled next: parameter
 * writer results add to the parameters to report and may set the key-cycling flag. A completed
 * response emits an optional KeyCyclingResponse, runs OnCompletedAction and completes the
 * observer, and any other response is forwarded. A derived class must assign request before
 * responses arrive, and the collected list and the flag build up across the responses of that
 * request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.SAEJ1587;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests;

namespace Torronix.Apis.ProductCommunication.Scheduler.Parameters
{
    /// <summary>
    /// Handles the responses to a parameter writer request.
    /// Each response that belongs to the request is either
    /// - collected as a parameter to report when the request completes, or
    /// - passed on to the observer of the request.
    /// </summary>
    public abstract class ParameterWriterBase
    {
        protected IActivityScheduler scheduler;
        private string partnerId;
        protected ILog log;
        /// <summary>
        /// Assigned by the derived class; OnNextHandler dereferences it for every response, so it
        /// must be set before any response is handled.
        /// </summary>
        internal RequestBase request;
        /// <summary>
        /// Becomes true once any J1587ParameterWriterResult reports success and stays true for the
        /// rest of the request.
        /// </summary>
        private bool useEcuKeyOffOnReset;

        /// <summary>
        /// Filled from parameter writer results and handed to OnCompletedAction when the request
        /// completes.
        /// </summary>
        private List<Parameter> parametersToReport = new List<Parameter>();
        protected ParameterWriterBase(IActivityScheduler scheduler, string partnerId, ILog log)
        {
            this.scheduler = scheduler ?? throw new ArgumentNullException(nameof(scheduler));
            this.log = log ?? throw new ArgumentNullException(nameof(log));
            this.partnerId = partnerId;
        }

        /// <summary>
        /// The parameters are only checked for null and emptiness here, not stored; the derived
        /// class passes them on through its request.
        /// </summary>
        protected ParameterWriterBase(IActivityScheduler scheduler, List<Parameter> parameters, string partnerId, ILog log)
            : this(scheduler, partnerId, log)
        {
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));
            if (!parameters.Any()) throw new ArgumentException("Parameters can NOT be empty.", nameof(parameters));
        }

        protected void OnNextHandler(IResponse x, IObserver<IResponse> observer)
        {
            // The scheduler is shared, so responses of other requests are dropped first, before
            // any typed handling, including their warnings and errors.
            if (!x.CorrelationId.Equals(request.CorrelationId)) return;

            switch (x)
            {
                // These four typed cases match on CorrelationId alone; only the default branch
                // also requires the request's Identifier.
                case WarningResponse warningResponse:
                    log.Warn($"Received warning: {warningResponse.Error}");
                    observer.OnNext(warningResponse);
                    break;

                case ErrorResponse errorResponse:
                    log.Error($"Received error: {errorResponse.Error}");
                    // Errors end the observable, and the writer then stops taking responses from
                    // the scheduler.
                    observer.OnError(errorResponse.Error);
                    break;

                case ParameterErrorResponse parameterErrorResponse:
                    log.Error($"Received error on parameter: {parameterErrorResponse.ErrorCode}");
                    observer.OnNext(parameterErrorResponse);
                    break;

                case ProgressResponse progressResponse:
                    log.Trace($"[{LoggingRules.Progress}] Percentage: {progressResponse.Progress}");
                    observer.OnNext(progressResponse);
                    break;

                default:

                    // Untyped responses must also carry this request's Identifier, otherwise they
                    // are ignored silently.
                    if (!x.Identifier.Equals(request.Identifier)) return;

                    // Order matters: the KeyCyclingResponse goes out before OnCompletedAction, and
                    // OnCompleted comes last. In ParameterWriter the completion therefore waits
                    // until both blocking reports have finished.
                    if (x is CompletedResponse)
                    {
                        // Send a Key Cycling Response when a J1587 parameter write succeeded
                        if (useEcuKeyOffOnReset)
                            observer.OnNext(new KeyCyclingResponse());

                        OnCompletedAction(parametersToReport);
                        log.Trace("Parameter writer request completed.");
                        log.Trace($"[{LoggingRules.Completed}] {nameof(ParameterWriter)}");
                        observer.OnCompleted();
                    }
                    else if (x is ParameterWriterResponseBase parameterWriterResult)
                    {
                        log.Trace($"Parameter writer request response received.");
                        parametersToReport.AddRange(parameterWriterResult.ParametersToReport.ToList());
                        // Because the new value is ORed with the old one, results that succeed and
                        // then fail leave the flag true, and non-J1587 results leave it unchanged;
                        // && binds tighter than ||.
                        useEcuKeyOffOnReset = x is J1587ParameterWriterResult result && result.Successful || useEcuKeyOffOnReset;
                    }
                    else
                    {
                        log.Trace($"OnNext of type {x.GetType().Name} is sent.");
                        observer.OnNext(x);
                    }
                    break;
            }
        }

        /// <summary>
        /// Does nothing by default; ParameterWriter overrides it to report the collected parameters
        /// before completion.
        /// </summary>
        internal virtual void OnCompletedAction(List<Parameter> parametersToReport)
        {
        }
    }
}
