/*
 * Sits between an activity agent and its observers, buffering node results and stamping one
 * chassis id onto them before sending them on as a single J1587 node reader response. Node reader
 * responses are only collected and never forwarded. A non-empty parameter reader response sets
 * every buffered node from its first value. A PID237 ParameterFailedException error instead sets
 * each node from its own entry in the exception. Both paths then emit the buffered nodes with this
 * proxy's identifier and correlation id, and every other response passes through unchanged. Nodes
 * must arrive before the chassis response to be included. Because a plain Subject keeps no
 * history, responses pushed before an observer subscribes are not replayed.
 */
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.SAEJ1587;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.SubscriptionProxies
{
    /// <summary>
    /// This proxy is responsible for merging the chassis ids and vins from a network scan over and returning them
    /// as a single J1587 response. 
    /// </summary>
    internal class Tea2ChassisIdAndVinMerger : ISubscriptionProxy
    {
        private readonly Subject<IResponse> subject;
        private readonly Guid correlationId;
        /// <summary>
        /// Grows with every node reader response and is never cleared in this class, so a node
        /// reported twice appears twice.
        /// </summary>
        private readonly List<Node> tea2Nodes;
        private readonly ILog log;

        public Tea2ChassisIdAndVinMerger(IActivityAgent activityAgent, Guid identifier, Guid correlationId, ILog log)
        {
            this.log = log;
            this.correlationId = correlationId;
            tea2Nodes = new List<Node>();
            subject = new Subject<IResponse>();
            SubscribeToAgent(activityAgent, identifier);
        }

        private void SubscribeToAgent(IActivityAgent activityAgent, Guid identifier)
        {
            activityAgent.Subscribe(result =>
                {
                    // Buffered only, so observers see these nodes just in the merged response.
                    if (result is J1587NodeReaderResponse response)
                    {
                        tea2Nodes.AddRange(response.NodeResults);
                        return;
                    }

                    if (result is J1587ParameterReaderResponse parameterResponse)
                    {
                        // A null or empty result list skips this branch; because it is not an
                        // error response, it is then forwarded unchanged.
                        if (parameterResponse.ParameterResults != null && parameterResponse.ParameterResults.Any())
                        {
                            try
                            {
                                // Parse failures become per-node warnings inside this call; any
                                // other exception is logged and ends the output stream.
                                SetSameChassisIdOnAllNodes(parameterResponse.ParameterResults);
                            }
                            catch (Exception e)
                            {
                                log.Error(e.ToString());
                                subject.OnError(e);
                                return;
                            }

                            subject.OnNext(
                                new J1587NodeReaderResponse(tea2Nodes)
                                {
                                    Identifier = identifier,
                                    CorrelationId = correlationId
                                });

                            return;
                        }
                    }

                    // HasChassisIdMismatch has already checked the error type, so the cast below
                    // cannot fail.
                    if (result is ParameterErrorResponse error && HasChassisIdMismatch(error))
                    {
                        log.Warn($@"Parameter error response on PID237. Type of error is {error.ParameterError.GetType()}");

                        HandleChassisIdMismatch((ParameterFailedException) error.ParameterError);

                        // The ParameterFailedException is replaced with the J1587NodeReaderResponse. 
                        // Consumers are not concerned with the internal mechanism that is resolving the chassis id mismatch problem.
                        subject.OnNext(
                            new J1587NodeReaderResponse(tea2Nodes)
                            {
                                Identifier = identifier,
                                CorrelationId = correlationId
                            });
                        return;
                    }

                    // Every response no earlier branch consumed, including errors for other
                    // parameters, is forwarded as is.
                    subject.OnNext(result);
                },
                error => { subject.OnError(error); },
                () => { subject.OnCompleted(); });
        }

        private void SetSameChassisIdOnAllNodes(IReadOnlyList<Domain.Parameters.Parameter> parameterResponse)
        {
            // Only the first parameter is used, and only when it holds a StringValue; otherwise
            // the nodes are left as they are, but the merged response is still sent.
            if (!(parameterResponse.FirstOrDefault()?.Value is StringValue chassis)) return;

            foreach (var node in tea2Nodes)
            {
                try
                {
                    // Each node parses the same value, so an invalid chassis id yields one warning
                    // per buffered node rather than one in all.
                    node.ProductId = new ProductId(ParseChassisId(chassis.Value));
                }
                catch (Exception)
                {
                    subject.OnNext(new WarningResponse(new InvalidChassisIdException($"Chassis Parse exception. {chassis} is not a valid chassis value"))
                    {
                        CorrelationId = correlationId
                    });
                }
            }
        }

        

        /// <summary>
        /// Spaces are removed before comparing, so "PID 237" is treated as "PID237".
        /// </summary>
        private static bool HasChassisIdMismatch(ParameterErrorResponse errorResponse)
        {
            return errorResponse.ErrorCode.Replace(" ", "") == "PID237" &&
                   errorResponse.ParameterError is ParameterFailedException;
        }

        /// <summary>
        /// This method is used to handle the ChassisIdMissMatchException on Tea2.
        /// Tea2 chassis id does not match with the ECU_00. 
        /// We are overriding all nodes on the vehicle with the 
        /// chassis id we receive from the exception itself.
        /// </summary>
        /// <param name="chassisIdMismatchException">The Exception score contains the chassis id we should send to all nodes in T2.</param>
        private void HandleChassisIdMismatch(ParameterFailedException chassisIdMismatchException)
        {
            // Nodes with no entry in the exception's map keep their current ProductId.
            foreach (var node in tea2Nodes)
            {
                if (chassisIdMismatchException.NodeToParameters.ContainsKey(node.NodeId))
                {
                    var parameter = chassisIdMismatchException.NodeToParameters[node.NodeId];
                    // A node without a string value is skipped, and later nodes are still
                    // overridden.
                    if (!(parameter?.Value is StringValue chassis)) continue;

                    try
                    {
                        node.ProductId = new ProductId(ParseChassisId((parameter.Value as StringValue).Value));
                    }
                    catch (Exception)
                    {
                        subject.OnNext(new WarningResponse(new InvalidChassisIdException($"Chassis Parse exception. {chassis} is not a valid chassis value"))
                        {
                            CorrelationId = correlationId
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Sanitizes and trims the raw string; if Sanitize returns null, null is passed on to
        /// ChassisId.
        /// </summary>
        private static ChassisId ParseChassisId(string chassisId)
        {
            return new ChassisId(chassisId.Sanitize()?.Trim());
        }

        /// <summary>
        /// Observers receive only what happens after they subscribe.
        /// </summary>
        public IDisposable Subscribe(IObserver<IResponse> observer)
        {
            return subject.Subscribe(observer);
        }
    }
}
