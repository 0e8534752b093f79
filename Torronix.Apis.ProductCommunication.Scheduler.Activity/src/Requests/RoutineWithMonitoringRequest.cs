/*
 * Runs a routine while monitoring parameters on the DoipJ1708J1587 protocol by turning one request
 * into several independent builder sequences. One sequence holds only the routine executor. Each
 * further sequence chains a node reader, a parameter reader and a parameter monitor, linked
 * through two subjects created for that sequence. All builders share the request's CorrelationId
 * and the same stop token, so cancelling it reaches the routine and every monitor. Any other
 * protocol produces no sequences.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Threading;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.SubscriptionProxies;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests
{
    /// <summary>
    /// Built from a routine definition plus a monitoring operation; both are required, while the
    /// partner id and stop token are stored as given without checks (a null partner id sets no fingerprint).
    /// </summary>
    internal class RoutineWithMonitoringRequest : RequestBase, IBuildersSequence
    {
        private readonly IRoutineDefinition routineDefinition;
        private readonly IParameterMonitoringOperation parameterMonitoringOperation;
        private readonly string partnerId;
        /// <summary>
        /// Passed to the routine executor and to every parameter monitoring builder, so one
        /// cancellation ends the routine and all monitors together.
        /// </summary>
        private readonly CancellationTokenSource stopObservable;

        internal RoutineWithMonitoringRequest(
            IRoutineDefinition routineDefinition,
            IParameterMonitoringOperation parameterMonitoringOperation,
            Guid id,
            string parnterId,
            ILog log,
            CancellationTokenSource stopObservable)
            : base(
                new ProgressStatus(),
                id,
                log)
        {
            this.routineDefinition = routineDefinition ?? throw new ArgumentNullException(nameof(routineDefinition));
            this.parameterMonitoringOperation = parameterMonitoringOperation ?? throw new ArgumentNullException(nameof(parameterMonitoringOperation));
            this.partnerId = parnterId;
            this.stopObservable = stopObservable;
            this.Log = log;
        }

        /// <summary>
        /// Returns one sequence for the routine plus one per entry in ParameterCodes. For example,
        /// two parameter-code entries give three sequences: the routine alone, then two sequences
        /// of three builders each.
        /// </summary>
        public IEnumerable<IEnumerable<IBuildable<IAdapter>>> GetBuildersSequences(ICommunicationHolder communicationHolder)
        {
            Log.Trace("Entering");

            var builderSequences = new List<List<IBuildable<IAdapter>>>();

            // Only DoipJ1708J1587 is handled; on any other protocol the returned list is empty,
            // not a list holding an empty sequence.
            if (communicationHolder.Protocol == Protocols.DoipJ1708J1587)
            {
                Log.Trace($@"Building activity sequence for protocol:{communicationHolder.Protocol}");

                var routineSequence = new List<IBuildable<IAdapter>>();

                // Build routine execution
                var routineExecutorAdapterBuilder = communicationHolder.ProtocolAdapterFactory
                    .RoutineExecutorAdapterBuilder(communicationHolder.ApciFactoryRequests)
                    .WithRoutineCode(routineDefinition.RoutineCode)
                    .WithRoutineInput(routineDefinition.RoutineInput)
                    .WithStopObservable(stopObservable)
                    .WithNode(routineDefinition.Node)
                    .WithIdentifiers(Identifier, CorrelationId);
                WithPartner(routineExecutorAdapterBuilder);

                // The cast throws InvalidCastException if the configured builder does not also
                // implement IBuildable<IAdapter>.
                routineSequence.Add((IBuildable<IAdapter>)routineExecutorAdapterBuilder);
                builderSequences.Add(routineSequence);

                // Each key supplies the node (its NodeId for the reader, the key itself for the
                // monitor) and each value supplies the filters for that node.
                foreach (var keyValuePair in parameterMonitoringOperation.ParameterCodes)
                {
                    // Build parameter monitoring
                    var monitoringSequence = new List<IBuildable<IAdapter>>();

                    var nodePropterties = new NodePropertyMetadata(NodeProperties.ClientNodeAddress);
                    // Fresh per entry: the node reader publishes to it as subscriber and the
                    // parameter reader below takes it as observer, so each monitored node has its
                    // own link between the two.
                    var subject = new Subject<IResponse>();
                    var nodeReaderAdapterBuilder = communicationHolder.ProtocolAdapterFactory
                        .NodeReaderAdapterBuilder(communicationHolder.ApciFactoryRequests)
                        .WithProperties(nodePropterties)
                        .WithSubscriber(subject)
                        .WithCache(communicationHolder.Cache)
                        .WithIdentifiers(Guid.NewGuid(), CorrelationId);

                    monitoringSequence.Add((IBuildable<IAdapter>)nodeReaderAdapterBuilder);

                    var parameterReaderProperties = new ParameterReaderPropertyMetadata(ParameterProperties.ParameterValue);
                    // Also fresh per entry: given to the parameter reader as its APCI subscription
                    // and to the monitoring builder below, so each monitor only sees its own
                    // node's results.
                    var subjectApci = new Subject<IParameterResults>();
                    var parameterReaderAdapterBuilder = communicationHolder.ProtocolAdapterFactory
                        .ParameterReaderAdapterBuilder(communicationHolder.ApciFactoryRequests)
                        .WithProperties(parameterReaderProperties)
                        .WithNode(keyValuePair.Key.NodeId)
                        .WithFilters(keyValuePair.Value)
                        .WithObserver(subject)
                        .WithAPCISubscription(subjectApci)
                        .WithIdentifiers(Guid.NewGuid(), CorrelationId);
                    WithPartner(parameterReaderAdapterBuilder);

                    monitoringSequence.Add((IBuildable<IAdapter>)parameterReaderAdapterBuilder);

                    // Added last, after both readers, and polls at MonitoringInterval until
                    // stopObservable is cancelled.
                    var builder = communicationHolder.ProtocolAdapterFactory
                        .ParameterMonitoringAdapterBuilder(communicationHolder.ApciFactoryRequests)
                        .WithStopObservable(stopObservable)
                        .WithNode(keyValuePair.Key)
                        .WithFilters(keyValuePair.Value)
                        .WithInterval(parameterMonitoringOperation.MonitoringInterval)
                        .WithParameterReaderAPCISubscription(subjectApci)
                        .WithIdentifiers(Identifier, CorrelationId);
                    WithPartner(builder);

                    monitoringSequence.Add((IBuildable<IAdapter>)builder);
                    builderSequences.Add(monitoringSequence);
                }
            }

            Log.Trace("Leaving");
            return builderSequences;
        }

        /// <summary>
        /// The partner id sets the fingerprint of the connection; a request made without one (by
        /// the scheduler itself) keeps the fingerprint that the caller's earlier requests set.
        /// </summary>
        private void WithPartner(IAdapterBuilderBase builder)
        {
            if (partnerId != null)
            {
                builder.WithPartnerId(partnerId);
            }
        }
    }
}
