/*
 * Builds the adapter steps for fault clearance, for one communication holder at a time, on either
 * the whole vehicle or a given list of nodes. GetBuildersSequences returns one sequence per
 * holder: a node reader step that reads the bus type, followed by clearance steps chosen by the
 * holder's protocol and by whether node ids were given. One Subject links them, passed to the node
 * reader as subscriber and to each clearance builder as observer, so these steps belong in the
 * same sequence. A clearance step that cannot be created becomes a FailedBuilder, except per-node
 * Iso15765 steps, which are logged and skipped.
 */
namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Adapter.Common.Interfaces;
    using Adapter.Common.Interfaces.VehicleAdapter;
    using Domain.Products;
    using Infrastructure.Messages.Common;
    using Infrastructure.Messages.Common.Properties;
    using Infrastructure.Messages.Interfaces;
    using Logging;
    using Interfaces;
    using SubscriptionProxies;
    using System.Reactive.Subjects;

    internal class FaultClearanceRequest : RequestBase, IBuildersSequence
    {
        /// <summary>
        /// An empty list means the whole vehicle is cleared by one builder carrying no node ids;
        /// otherwise only the ids whose protocol matches the holder are used, and ids for other
        /// protocols are dropped on that holder without a log entry.
        /// </summary>
        private readonly List<NodeId> nodeIds;
        /// <summary>
        /// Set only by the second constructor; the first leaves it at the enum's default value.
        /// </summary>
        private readonly Protocols protocol;

        /// <summary>
        /// Creates a FaultClearanceRequest which will clear all faults
        /// </summary>
        /// <param name="nodeIds">The node ids to clear faults on</param>
        /// <param name="log">A log</param>
        internal FaultClearanceRequest(List<NodeId> nodeIds, ILog log)
            : base(new ProgressStatus(), Guid.NewGuid(), log)
        {
            this.nodeIds = nodeIds ?? throw new ArgumentNullException("nodeIds");
        }

        /// <summary>
        /// Lets the caller supply the request id and progress status instead of creating new ones,
        /// and restrict the request to one protocol.
        /// </summary>
        internal FaultClearanceRequest(List<NodeId> nodes, Protocols protocol, Guid id, ProgressStatus progressStatus, ILog log)
            : base(progressStatus, id, log)
        {
            this.nodeIds = nodes ?? throw new ArgumentNullException("nodes");
            this.protocol = protocol;
        }

        public IEnumerable<IEnumerable<IBuildable<IAdapter>>> GetBuildersSequences(
            ICommunicationHolder communicationHolder)
        {
            Log.Trace("Entering");
            var adapterBuildableList = new List<IBuildable<IAdapter>>();
            // Each communication holder reports one protocol; when a protocol is given, a holder for
            // any other protocol gets a single empty sequence rather than no sequence.
            if (protocol != Protocols.NotDefined && communicationHolder.Protocol != protocol)
            {
                Log.Trace("Leaving");
                return new List<List<IBuildable<IAdapter>>> { adapterBuildableList };
            }

            Log.Trace($"Building activity sequence for protocol:{communicationHolder.Protocol}");

            // Replaces the empty list, so the returned list holds the node reader first and then
            // the clearance steps.
            adapterBuildableList = this.GetFaultClearanceAdapterBuilder(communicationHolder);
            // Runs over the full list, node reader included, and only on this path; the early
            // return above skips it.
            this.AddProgressToAllBuilders(adapterBuildableList);
            Log.Trace("Leaving");
            return new List<List<IBuildable<IAdapter>>> { adapterBuildableList };
        }

        private List<IBuildable<IAdapter>> GetFaultClearanceAdapterBuilder(
            ICommunicationHolder communicationHolder)
        {
            var adapterBuildableList = new List<IBuildable<IAdapter>>();
            // A new Subject per call, so each holder's sequence has its own link between its node
            // reader and its clearance builders.
            var subject = new Subject<IResponse>();

            // The node reader gets a fresh Guid as identifier while every clearance builder uses
            // the request's Identifier; all share CorrelationId. This call is outside any try, so
            // an error here leaves GetBuildersSequences.
            var clearFaultsAdapterBuilder = communicationHolder.ProtocolAdapterFactory
                .NodeReaderAdapterBuilder(communicationHolder.ApciFactoryRequests)
                .WithProperties(new NodePropertyMetadata(NodeProperties.BusType))
                .WithSubscriber(subject)
                .WithCache(communicationHolder.Cache)
                .WithIdentifiers(Guid.NewGuid(), CorrelationId);

            adapterBuildableList.Add(clearFaultsAdapterBuilder);

            // For example, nodeIds empty gives the reader plus one vehicle-wide step; nodeIds [A,
            // B] on J1939 gives the reader plus one step holding both ids.
            var adapterBuilders = nodeIds.Any()
                ? this.GetFaultClearanceForFilteredNodes(communicationHolder, subject)
                : this.GetVehicleFaultClearanceAdapterBuilder(communicationHolder, subject);

            adapterBuildableList.AddRange(adapterBuilders);

            return adapterBuildableList;
        }

        private IEnumerable<IBuildable<IAdapter>> GetFaultClearanceForFilteredNodes(
           ICommunicationHolder communicationHolder, Subject<IResponse> subject)
        {
            // Any holder protocol other than Iso15765 takes the J1939 path. With ids [A on
            // Iso15765, B on J1939], an Iso15765 holder gets one step for A and any other holder
            // one step for B; if no id matches, no clearance step is added and the sequence holds
            // only the node reader.
            return communicationHolder.Protocol == Protocols.Iso15765
                ? this.GetFaultClearanceForTea2Plus(
                    communicationHolder,
                    subject, 
                    nodeIds.Where(nodeId => nodeId.Protocol == Protocols.Iso15765))
                : this.GetFaultClearanceForTea2(
                    communicationHolder,
                    subject,
                    nodeIds.Where(nodeId => nodeId.Protocol == Protocols.J1939));
        }

        private List<IBuildable<IAdapter>> GetFaultClearanceForTea2(
            ICommunicationHolder communicationHolder,
            Subject<IResponse> subject,
            IEnumerable<NodeId> nodeIdsToClear)
        {
            List<IBuildable<IAdapter>> buildAdapter = new List<IBuildable<IAdapter>>();
            try
            {
                // The filter is lazy, so Any here and ToList below each run it; with no matching
                // ids nothing is added.
                if (nodeIdsToClear.Any())
                {
                    var faultClearanceAdapterBuilder = communicationHolder.ProtocolAdapterFactory
                        .FaultClearanceAdapterBuilder(communicationHolder.ApciFactoryRequests)
                        .WithNodeIds(nodeIdsToClear.ToList())
                        .WithObserver(subject)
                        .WithIdentifiers(Identifier, CorrelationId);

                    buildAdapter.Add(faultClearanceAdapterBuilder);
                }
            }
            catch (Exception e)
            {
                Log.Trace("Fail to create a FaultClearanceAdapterBuilder for tea2 nodes: " + e.Message);
                // Keeps the failed step in the sequence and defers the error until Build, rather
                // than dropping the step.
                buildAdapter.Add(new FailedBuilder(e));
            }

            return buildAdapter;
        }

        private List<IBuildable<IAdapter>> GetFaultClearanceForTea2Plus(
            ICommunicationHolder communicationHolder,
            Subject<IResponse> subject,
            IEnumerable<NodeId> nodeIdsToClear)
        {
            var buildAdapter = new List<IBuildable<IAdapter>>();
            // One builder per node, so each Iso15765 node is cleared by its own step.
            foreach (var nodeId in nodeIdsToClear)
            {
                try
                {
                    var faultClearanceAdapterBuilder = communicationHolder.ProtocolAdapterFactory
                         .FaultClearanceAdapterBuilder(communicationHolder.ApciFactoryRequests)
                         .WithNodeIds(new List<NodeId> { nodeId })
                         .WithObserver(subject)
                         .WithIdentifiers(Identifier, CorrelationId);

                    buildAdapter.Add(faultClearanceAdapterBuilder);
                }
                catch (Exception e)
                {
                    // No FailedBuilder is added here: the failed node is skipped and the remaining
                    // nodes still get steps.
                    Log.Trace($"Fail to create a FaultClearanceAdapterBuilder for node {nodeId} : {e.Message}");
                }
            }

            return buildAdapter;
        }

        private List<IBuildable<IAdapter>> GetVehicleFaultClearanceAdapterBuilder(
            ICommunicationHolder communicationHolder, Subject<IResponse> subject)
        {
            var buildableAdapter = new List<IBuildable<IAdapter>>();
            try
            {
                // No WithNodeIds call, so the builder carries no node list; this is the
                // vehicle-wide case.
                var faultClearanceAdapterBuilder = communicationHolder.ProtocolAdapterFactory
                    .FaultClearanceAdapterBuilder(communicationHolder.ApciFactoryRequests)
                    .WithObserver(subject)
                    .WithIdentifiers(Identifier, CorrelationId);


                buildableAdapter.Add(faultClearanceAdapterBuilder);
            }
            catch (Exception e)
            {
                Log.Trace("Fail to create a VehicleFaultClearanceAdapterBuilder: " + e.Message);
                buildableAdapter.Add(new FailedBuilder(e));
            }

            return buildableAdapter;
        }

        /// <summary>
        /// Takes the place of a clearance step that could not be built: building it throws that
        /// error, so its branch fails and the request ends with the error instead of completing.
        /// </summary>
        private sealed class FailedBuilder : IBuildable<IAdapter>
        {
            private readonly Exception error;

            public FailedBuilder(Exception error)
            {
                this.error = error;
            }

            public Guid CorrelationID { get; set; }

            public Guid Identifier { get; set; }

            public IAdapter Build() => throw error;
        }

        public override ISubscriptionProxy GetSubscriptionProxy(IActivityAgent activityAgent)
        {
            // The progress merger and the agent subscription are combined into one proxy, both
            // keyed by the same CorrelationId the builders were given.
            var progressMerger = new ProgressMerger(this.RequestProgressStatus, CorrelationId, this.Log);
            var subscriptionProxy = new SubscriptionProxy(activityAgent);
            return new CompositeMerger(new List<ISubscriptionProxy> { progressMerger, subscriptionProxy });
        }
    }
}
