/*
 * Relays an activity agent's parameter write responses to subscribers and records which requested
 * parameter codes were acknowledged. Codes from successful responses count only when they equal a
 * ParameterCode in the filter, and error responses count their code too. On completion, each
 * filter entry whose code was never recorded is reported with a MissingParameterException before
 * the stream completes. Codes are compared exactly, without the space removal the reader proxy
 * uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.SubscriptionProxies
{
    internal class ParameterWriterMerger : ISubscriptionProxy
    {
        /// <summary>
        /// Acknowledged codes, with repeats when the filter lists a code twice; only membership
        /// matters for the completion check.
        /// </summary>
        private readonly List<string> parameters;
        private readonly Subject<IResponse> subject;
        private readonly ILog log;

        public ParameterWriterMerger(IActivityAgent activityAgent, Guid identifier, Guid correlationId, List<Parameter> parameterFilter, ILog log) : this(activityAgent, identifier, correlationId, parameterFilter)
        {
            this.log = log;
        }
        public ParameterWriterMerger(IActivityAgent activityAgent, Guid identifier, Guid correlationId, List<Parameter> parameterFilter)
        {
            parameters = new List<string>();
            activityAgent.Subscribe(
                result =>
                {
                    var response = result as ParameterWriterResponseBase;
                    // Unsuccessful responses add nothing, so their codes are reported missing at
                    // completion unless an error response names them.
                    if (response != null && response.Successful && response.Parameters.Any())
                    {
                        // Pairs each returned code with every filter entry and keeps the pairs
                        // whose codes are equal. Example: filter P1, P2 and response P1, X add
                        // only P1, and completion later reports P2 as missing.
                        parameters.AddRange(response.Parameters.SelectMany(parameters => parameterFilter, (parameters, paramFilter) => new { parameters, paramFilter })
                            .Where(c => c.paramFilter.ParameterCode == c.parameters)
                            .Select(c => c.parameters));
                    }

                    var responseError = result as ParameterErrorResponse;
                    if (responseError?.ParameterError != null)
                    {
                        // The error code is stored as given, so it counts at completion only if it
                        // equals the filter's ParameterCode exactly.
                        parameters.Add(responseError.ErrorCode);
                    }

                    subject.OnNext(result);
                },
                error =>
                {
                    log?.Error(error.ToString());
                    subject.OnError(error);
                }, () =>
                {
                    var missing = parameterFilter.Where(paramter => !parameters.Contains(paramter.ParameterCode)).ToList();
                    var exception = new MissingParameterException("Could not find a parameter");

                    foreach (var item in missing)
                    {
                        subject.OnNext(new ParameterErrorResponse(item.ParameterCode, exception) { Identifier = identifier, CorrelationId = correlationId });
                    }

                    subject.OnCompleted();
                });

            // Assigned after subscribing, as in the reader proxy; the callbacks read the field
            // when invoked, so they publish to it for notifications delivered after construction.
            this.subject = new Subject<IResponse>();
        }

        public IDisposable Subscribe(IObserver<IResponse> observer)
        {
            return subject.Subscribe(observer);
        }
    }
}
