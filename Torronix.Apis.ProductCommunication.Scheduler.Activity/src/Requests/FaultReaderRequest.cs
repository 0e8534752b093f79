/*
 * Builds the adapter steps that read faults from the given nodes as a single sequence per
 * communication holder: a node reader for the bus type, then a fault reader linked to it through
 * one Subject. Unlike fault clearance, every holder gets this sequence regardless of protocol, and
 * the node list is passed unfiltered. Extended data is added only when requested, through a cast
 * to IFaultReaderAdapterBuilder. An error while creating the builders is logged and rethrown, so
 * the caller gets no sequence rather than a failing step.
 */
namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests
{
    using System;
    using System.Collections.Generic;
    using Adapter.Common;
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

    internal sealed class FaultReaderRequest : RequestBase, IBuildersSequence
    {
        /// <summary>
        /// Passed as given to every holder's fault reader; null is rejected in the constructor, an
        /// empty list is not.
        /// </summary>
        private readonly List<NodeId> nodes;
        private readonly bool includeExtendedData;
        private readonly FaultReaderFilter faultReaderFilter;

        /// <summary>
        /// Creates a new request id and ProgressStatus and forwards to the full constructor.
        /// </summary>
        internal FaultReaderRequest(
            List<NodeId> nodes,
            bool includeExtendedData,
            FaultReaderFilter filter,
            ILog log)
           : this(
                nodes,
                includeExtendedData,
                filter,
                Guid.NewGuid(),
                new ProgressStatus(),
                log)
        {
        }

        internal FaultReaderRequest(
            List<NodeId> nodes,
            bool includeExtendedData,
            FaultReaderFilter filter,
            Guid id,
            ProgressStatus progressStatus,
            ILog log)
            : base(progressStatus, id, log)
        {
            this.faultReaderFilter = filter;
            this.includeExtendedData = includeExtendedData;
            this.nodes = nodes ?? throw new ArgumentNullException("nodes");
            this.Log = log;
        }
        public IEnumerable<IEnumerable<IBuildable<IAdapter>>> GetBuildersSequences(ICommunicationHolder communicationHolder)
        {
            Log.Trace("Entering");
            var adapterBuildableList = new List<IBuildable<IAdapter>>();

            Log.Trace($"Building activity sequence for protocol:{communicationHolder.Protocol}");
            try
            {
                var subject = new Subject<IResponse>();
                // The node reader gets a fresh Guid as identifier, while the fault reader below
                // uses the request's Identifier; both share CorrelationId.
                var readFaultsAdapterBuilder = communicationHolder.ProtocolAdapterFactory
                    .NodeReaderAdapterBuilder(communicationHolder.ApciFactoryRequests)
                    .WithProperties(new NodePropertyMetadata(NodeProperties.BusType))
                    .WithSubscriber(subject)
                    .WithCache(communicationHolder.Cache)
                    .WithIdentifiers(Guid.NewGuid(), CorrelationId);

                adapterBuildableList.Add(readFaultsAdapterBuilder);

                var faultReaderAdapterBuilder = communicationHolder.ProtocolAdapterFactory
                    .FaultReaderAdapterBuilder(communicationHolder.ApciFactoryRequests)
                    .WithObserver(subject)
                    .WithNodeIds(nodes)
                    .WithFilters(this.faultReaderFilter)
                    .WithIdentifiers(Identifier, CorrelationId);

                if (includeExtendedData)
                {
                    // The builder is held as the type WithIdentifiers returns, so it is cast back
                    // to reach WithExtendedData; a builder that does not implement
                    // IFaultReaderAdapterBuilder throws InvalidCastException here, which is logged
                    // and rethrown below.
                    faultReaderAdapterBuilder = ((IFaultReaderAdapterBuilder)faultReaderAdapterBuilder).WithExtendedData();
                }

                adapterBuildableList.Add(faultReaderAdapterBuilder);
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
                // Rethrowing with throw keeps the original stack trace; the progress step below is
                // then never reached.
                throw;
            }

            this.AddProgressToAllBuilders(adapterBuildableList);
            Log.Trace("Leaving");
            return new List<List<IBuildable<IAdapter>>> { adapterBuildableList };
        }


        public override ISubscriptionProxy GetSubscriptionProxy(IActivityAgent activityAgent)
        {
            // Same pairing as the clearance request, but the ProgressMerger is created without a
            // log.
            var progressMerger = new ProgressMerger(this.RequestProgressStatus, CorrelationId);
            var subscriptionProxy = new SubscriptionProxy(activityAgent);
            return new CompositeMerger(new List<ISubscriptionProxy> { progressMerger, subscriptionProxy });
        }
    }
}
