/*
 * Reads transferable parameters from a list of nodes, choosing the node kind and the sequence
 * layout by protocol. On DoipJ1708J1587 each Tea2Plus node gets its own sequence of a node reader
 * and a parameter reader sharing one subject. On DoipJ1939 all Tea2 nodes share a single sequence
 * headed by one node reader. Progress is added to every builder, and the subscription proxy merges
 * that progress with the agent's normal subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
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
    internal sealed class TransferableParameterReaderRequest : RequestBase, IBuildersSequence
    {
        public List<Node> NodesList { get; }
        public string PartnerId { get; }

        public ParameterReaderPropertyMetadata Properties { get; }

        internal TransferableParameterReaderRequest(ParameterReaderPropertyMetadata propertyMetadata, string partnerId, Guid id, ProgressStatus progressStatus, List<Node> nodes, ILog log)
            : base(progressStatus, id)
        {
            PartnerId = partnerId;
            Properties = propertyMetadata;
            NodesList = nodes;
            // Identifier and CorrelationId both take the request id, so every parameter reader
            // carries the same pair; node readers instead get a new Guid as identifier.
            Identifier = id;
            CorrelationId = id;
            Log = log;
        }

        public IEnumerable<IEnumerable<IBuildable<IAdapter>>> GetBuildersSequences(ICommunicationHolder communicationHolder)
        {
            Log.Trace("Entering");

            var builderSequences = new List<List<IBuildable<IAdapter>>>();
            // Any other protocol returns an empty list of sequences.
            if (communicationHolder.Protocol == Protocols.DoipJ1708J1587)
            {
                BuildForTea2Plus(communicationHolder, builderSequences);
            }
            else if (communicationHolder.Protocol == Protocols.DoipJ1939)
            {
                BuildForTea2(communicationHolder, builderSequences);
            }

            Log.Trace("Leaving");
            return builderSequences;
        }

        /// <summary>
        /// Each node gets its own subject and sequence. For example, three Tea2Plus nodes give
        /// three sequences of two builders each, with the node reader first.
        /// </summary>
        private void BuildForTea2Plus(ICommunicationHolder communicationHolder, List<List<IBuildable<IAdapter>>> builderSequences)
        {
            var tea2PlusNodes = this.NodesList.Where(n => n.IsTea2PlusNode);
            foreach (var node in tea2PlusNodes)
            {
                var subject = new Subject<IResponse>();

                var builders = new List<IBuildable<IAdapter>>
                {
                    this.BuildNodeReaderSequence(communicationHolder, subject),
                    this.BuildParameterReaderSequence(communicationHolder, node, subject)
                };

                // Called once the list is complete so that progress covers both builders.
                AddProgressToAllBuilders(builders);

                builderSequences.Add(builders);
            }
        }

        /// <summary>
        /// All Tea2 nodes share one sequence and one subject. For example, three Tea2 nodes give a
        /// single sequence of four builders: one node reader, then three parameter readers.
        /// </summary>
        private void BuildForTea2(ICommunicationHolder communicationHolder, List<List<IBuildable<IAdapter>>> builderSequences)
        {
            var tea2Nodes = NodesList.Where(n => n.IsTea2Node).ToList();
            // With no Tea2 nodes nothing is added, so the result holds no sequences rather than a
            // lone node reader.
            if (!tea2Nodes.Any())
            {
                return;
            }

            // The one node reader publishes to this subject and every parameter reader in the
            // sequence observes it.
            var subject = new Subject<IResponse>();

            var builders = new List<IBuildable<IAdapter>>
            {
                this.BuildNodeReaderSequence(communicationHolder, subject)
            };

            foreach (var node in tea2Nodes)
            {
                builders.Add(this.BuildParameterReaderSequence(communicationHolder, node, subject));
            }

            AddProgressToAllBuilders(builders);

            builderSequences.Add(builders);
        }

        private IBuildable<IAdapter> BuildParameterReaderSequence(
            ICommunicationHolder communicationHolder,
            Node node,
            Subject<IResponse> subject)
        {
            Log.Debug($"Parameter reader request for node {node}");

            return communicationHolder.ProtocolAdapterFactory
               .ParameterReaderAdapterBuilder(communicationHolder.ApciFactoryRequests)
               .WithNode(node.NodeId)
               .WithTransferables()
               .WithObserver(subject)
               .WithProperties(this.Properties)
               .WithPartnerId(PartnerId)
               .WithIdentifiers(Identifier, CorrelationId);
        }

        /// <summary>
        /// Requests the client node address and is given the holder's cache, feeding the subject
        /// that the parameter readers observe.
        /// </summary>
        private IBuildable<IAdapter> BuildNodeReaderSequence(ICommunicationHolder communicationHolder, Subject<IResponse> subject)
        {
            var nodePropertyMetadata = new NodePropertyMetadata(NodeProperties.ClientNodeAddress);
            Log.Trace($"Building activity sequence for protocol:{communicationHolder.Protocol}");

            return communicationHolder.ProtocolAdapterFactory
                .NodeReaderAdapterBuilder(communicationHolder.ApciFactoryRequests)
                .WithProperties(nodePropertyMetadata)
                .WithSubscriber(subject)
                .WithCache(communicationHolder.Cache)
                .WithIdentifiers(Guid.NewGuid(), CorrelationId);
        }

        /// <summary>
        /// The progress merger comes first in the list, ahead of the plain subscription proxy, and
        /// both are wrapped in one composite.
        /// </summary>
        public override ISubscriptionProxy GetSubscriptionProxy(IActivityAgent activityAgent)
        {
            var progressMerger = new ProgressMerger(RequestProgressStatus, this.CorrelationId, Log);

            var subscriptionProxy = new SubscriptionProxy(activityAgent);

            return new CompositeMerger(new List<ISubscriptionProxy>
            {
                progressMerger,
                subscriptionProxy,
            });
        }
    }
}
