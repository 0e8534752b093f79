/*
 * Relays an activity agent's parameter read responses to its own subscribers and tracks which
 * parameter codes have been seen. Each response is trimmed to codes not returned before. A
 * repeated code whose value differs from the first one recorded produces a ParameterErrorResponse
 * ahead of the trimmed response. Error responses also count their code as read. On completion,
 * each code in the requested filter that was never read, compared with spaces removed, is reported
 * as missing before the stream completes.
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
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Exceptions;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.SubscriptionProxies
{
    internal class ParameterReaderMerger : ISubscriptionProxy
    {
        /// <summary>
        /// Every parameter accepted so far, in arrival order; only the first value for each code is
        /// kept, and later values are compared against it.
        /// </summary>
        private readonly List<Parameter> parameters;
        private readonly Subject<IResponse> subject;
        private readonly ILog log;

        public ParameterReaderMerger(IActivityAgent activityAgent, Guid identifier, Guid correlationId, List<string> parameterFilter, ILog log) : this(activityAgent, identifier, correlationId, parameterFilter)
        {
            this.log = log;
        }

        public ParameterReaderMerger(IActivityAgent activityAgent, Guid identifier, Guid correlationId, List<string> parameterFilter)
        {
            parameters = new List<Parameter>();
            // Codes counted as answered, with spaces removed so the completion check can match a
            // filter entry such as "Tank Level" against "TankLevel"; the comparison stays
            // case-sensitive.
            var readParameter = new List<string>();

            activityAgent.Subscribe(
                result =>
                {
                    var response = result as ParameterReaderResponseBase;
                    if (response?.ParameterResults != null && response.ParameterResults.Any())
                    {
                        // Mismatches are found before the new parameters are added, so only values
                        // recorded by earlier responses are compared. Example: after A=1 arrives,
                        // a later response with A=2 and B=5 yields a mismatch for A and keeps only
                        // B.
                        var paramsWithMismatch = CheckMismatch(response);

                        // Two entries with the same new code in one response are both kept,
                        // because parameters is not updated until after this list is built.
                        var filteredParameters = response.ParameterResults.Where(resultParam => parameters.All(sentParam => resultParam.ParameterCode != sentParam.ParameterCode)).ToList();

                        if (filteredParameters != null)
                        {
                            // The response object itself is changed before it is forwarded, so
                            // subscribers see only the new codes; a response made only of repeats
                            // is forwarded with an empty list.
                            response.ParameterResults = filteredParameters.ToList();
                            parameters.AddRange(filteredParameters);
                            readParameter.AddRange(filteredParameters.Select(parameter => parameter.ParameterCode.Replace(" ", string.Empty)));
                        }

                        if (paramsWithMismatch.Any())
                        {
                            foreach (var keyPair in paramsWithMismatch)
                            {
                                // Mismatch errors carry this proxy's identifier and correlation id
                                // and are emitted before the trimmed response below.
                                subject.OnNext(new ParameterErrorResponse(keyPair.Key, keyPair.Value) { Identifier = identifier, CorrelationId = correlationId });
                            }
                        }
                    }

                    var responseError = result as ParameterErrorResponse;
                    if (responseError?.ParameterError != null)
                    {
                        // A failed parameter counts as answered, so it is not reported again as
                        // missing at completion.
                        readParameter.Add(responseError.ErrorCode?.Replace(" ", string.Empty));
                    }

                    // Every notification is forwarded, including results of other types and error
                    // responses.
                    subject.OnNext(result);
                },
                error =>
                {
                    log?.Error(error.ToString());
                    subject.OnError(error);
                }, () =>
                {
                    // Runs only on normal completion; a filter entry is missing when its
                    // space-stripped form is not in readParameter, and all missing entries share
                    // one exception instance.
                    var missing = parameterFilter.Where(parameter => !readParameter.Contains(parameter.Replace(" ", string.Empty))).ToList();
                    var exception = new MissingParameterException("Parameter is missing");
                    foreach (var item in missing)
                    {
                        subject.OnNext(new ParameterErrorResponse(item, exception) { Identifier = identifier, CorrelationId = correlationId });
                    }

                    subject.OnCompleted();
                });

            // The subject is assigned after subscribing; the callbacks read the field when they
            // run, so they publish to this instance for notifications delivered after the
            // constructor returns.
            this.subject = new Subject<IResponse>();
        }

        /// <summary>
        /// Returns, per code, a MismatchException for each result whose code was already recorded
        /// but whose value differs from the first recorded value by Equals; equal values produce
        /// nothing, and a code repeated in the result keeps a single dictionary entry.
        /// </summary>
        private Dictionary<string, Exception> CheckMismatch(ParameterReaderResponseBase result)
        {
            var paramsWithMismatch = new Dictionary<string, Exception>();

            var summedParams = result.ParameterResults?.Where(resultParam =>
                     parameters.Any(sentParam => resultParam.ParameterCode == sentParam.ParameterCode));

            if (summedParams == null)
                return paramsWithMismatch;

            foreach (var param in summedParams)
            {
                var mismatchedParam = parameters.FirstOrDefault(p => p.ParameterCode == param.ParameterCode);

                if (mismatchedParam == null)
                    continue;

                if (!mismatchedParam.Value.Equals(param.Value))
                {
                    paramsWithMismatch[mismatchedParam.ParameterCode] = new MismatchException("Value mismatch for parameter:" + mismatchedParam.ParameterCode);
                }
            }
            return paramsWithMismatch;
        }

        /// <summary>
        /// Subscribers attach to the subject, which does not replay, so notifications emitted
        /// before subscribing are not seen.
        /// </summary>
        public IDisposable Subscribe(IObserver<IResponse> observer)
        {
            return subject.Subscribe(observer);
        }
    }
}
