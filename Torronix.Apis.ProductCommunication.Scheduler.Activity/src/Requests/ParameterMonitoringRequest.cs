/*
 * Builds repeated parameter reads for a monitoring operation, one independent sequence per node
 * entry in the operation's ParameterCodes. Each sequence chains three builders through reactive
 * subjects. A node reader identifies the node and publishes into a response subject. A parameter
 * reader observes that subject and forwards its results into a second subject. A monitoring
 * builder consumes those results at the operation's interval until the shared
 * CancellationTokenSource is cancelled. Only Iso15765 is handled; any other protocol yields no
 * sequences at all.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Threading;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.SubscriptionProxies;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests
{
    internal class ParameterMonitoringRequest : RequestBase, IBuildersSequence
    {
        private readonly IParameterMonitoringOperation parameterMonitoringOperation;
        private readonly string partnerId;
        /// <summary>
        /// One token source is handed to every monitoring builder, so cancelling it reaches all
        /// sequences built by this request.
        /// </summary>
        private readonly CancellationTokenSource stopObservable;

        internal ParameterMonitoringRequest(IParameterMonitoringOperation parameterMonitoringOperation, string partnerId, Guid id, ILog log, CancellationTokenSource stopObservable)
            : base(new ProgressStatus(), id, log)
        {
            // Only the operation is checked for null; partnerId and stopObservable are stored as
            // given.
            this.parameterMonitoringOperation = parameterMonitoringOperation ?? throw new ArgumentNullException(nameof(parameterMonitoringOperation));
            Log = log;
            this.partnerId = partnerId;
            this.stopObservable = stopObservable;
        }

        public IEnumerable<IEnumerable<IBuildable<IAdapter>>> GetBuildersSequences(ICommunicationHolder communicationHolder)
        {
            Log.Trace("Entering");
            var listOfActivitySequences = new List<List<IBuildable<IAdapter>>>();
            // Unlike the other requests, a non-matching protocol returns an empty outer list
            // rather than one empty sequence, and no progress is attached to any builder.
            if (communicationHolder.Protocol == Protocols.Iso15765) //TEA2plus
            {
                Log.Trace($"Building activity sequence for protocol:{communicationHolder.Protocol}");
                // Each entry pairs a node key with its parameter codes. For example, an operation
                // with two entries produces two sequences of three builders each.
                foreach (var parameterMonitoringEntry in parameterMonitoringOperation.ParameterCodes)
                {
                    var activitySequence = new List<IBuildable<IAdapter>>();

                    // Created per entry, so each node's reader chain stays separate from the
                    // others.
                    var parameterSubject = new Subject<IResponse>();

                    // Stamped with a new Guid, so it does not report under the request's
                    // Identifier.
                    IAdapterBuilderBase nodeReaderBuilder = ((IAdapterBuilderBase)communicationHolder.ProtocolAdapterFactory.NodeReaderAdapterBuilder(communicationHolder.ApciFactoryRequests)
                        .WithProperties(new NodePropertyMetadata(NodeProperties.Identify)))
                        .WithSubscriber(parameterSubject)
                        .WithCache(communicationHolder.Cache)
                        .WithIdentifiers(Guid.NewGuid(), CorrelationId);
                    activitySequence.Add(nodeReaderBuilder);

                    var parameterReaderResults = new Subject<IParameterResults>();

                    // Reads current values on the entry's node for its codes. It observes the node
                    // reader's subject and pushes its results into parameterReaderResults for the
                    // monitoring builder.
                    IAdapterBuilderBase parameterReaderBuilder = ((IAdapterBuilderBase)communicationHolder.ProtocolAdapterFactory
                        .ParameterReaderAdapterBuilder(communicationHolder.ApciFactoryRequests)
                        .WithProperties(new ParameterReaderPropertyMetadata(ParameterProperties.Value))
                        .WithNode(parameterMonitoringEntry.Key.NodeId)
                        .WithFilters(parameterMonitoringEntry.Value)
                        .WithObserver((ISubject<IResponse>)parameterSubject)
                        .WithAPCISubscription((ISubject<IParameterResults>)parameterReaderResults))
                        .WithPartnerId(partnerId)
                        .WithIdentifiers(Guid.NewGuid(), CorrelationId);
                    activitySequence.Add(parameterReaderBuilder);

                    // The only builder of the three stamped with the request's Identifier. It
                    // takes the whole entry key as its node, while the reader above takes only
                    // Key.NodeId.
                    IAdapterBuilderBase parameterMonitoringBuilder = ((IAdapterBuilderBase)communicationHolder.ProtocolAdapterFactory
                        .ParameterMonitoringAdapterBuilder(communicationHolder.ApciFactoryRequests)
                        .WithStopObservable(stopObservable)
                        .WithNode(parameterMonitoringEntry.Key)
                        .WithFilters(parameterMonitoringEntry.Value)
                        .WithInterval(parameterMonitoringOperation.MonitoringInterval)
                        .WithParameterReaderAPCISubscription(parameterReaderResults))
                        .WithPartnerId(partnerId)
                        .WithIdentifiers(Identifier, CorrelationId);
                    activitySequence.Add(parameterMonitoringBuilder);

                    listOfActivitySequences.Add(activitySequence);
                }
            }

            Log.Trace("Leaving");
            return listOfActivitySequences;
        }
    }
}
