/*
 * Turns a node-reading request into adapter builders for the protocol of the given communication
 * holder, and supplies the subscription proxy that merges their results. GetBuildersSequences
 * always returns exactly one sequence. It checks that Filters carries a list of NodeId and then
 * lets the protocol choose how many builders go into that sequence. On J1708 a node reader and a
 * parameter reader are linked through a shared Subject, so two builders are produced. On Iso15765
 * and J1939 a single node reader is produced. GetSubscriptionProxy pairs a progress merger with a
 * TEA2 chassis-id/VIN merger, both keyed on the same Identifier and CorrelationId that the
 * builders were stamped with.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Filters;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.SubscriptionProxies;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests
{
    internal sealed class NodeReaderRequest : RequestBase, IBuildersSequence
    {
        /// <summary>
        /// The single parameter code that the extra J1708 parameter reader is filtered to.
        /// </summary>
        private const string ChassisIdParamCode = "PID237";

        public NodePropertyMetadata Properties { get; }

        public NodeFilterMetadataBase Filters { get; }

        /// <summary>
        /// Passed unchanged to every builder this request creates.
        /// </summary>
        private bool ForcedReadOut { get; }

        /// <summary>
        /// The given id is used as both Identifier and CorrelationId, so results and progress for
        /// this request can be matched by either value.
        /// </summary>
        internal NodeReaderRequest(NodePropertyMetadata propertyMetadata, NodeFilterMetadataBase filterBase, Guid id,
            ProgressStatus progressStatus, ILog log, bool forcedReadOut = false)
            : base(progressStatus, id, log)
        {
            Properties = propertyMetadata;
            Filters = filterBase;

            Identifier = id;
            CorrelationId = id;
            ForcedReadOut = forcedReadOut;
        }

        internal NodeReaderRequest(NodePropertyMetadata propertyMetadata, NodeFilterMetadataBase filterBase, Guid id,
            ILog log, bool forcedReadOut = false)
            : this(propertyMetadata, filterBase, id, new ProgressStatus(), log, forcedReadOut)
        {
        }

        /// <summary>
        /// Each request built this way gets a fresh Guid, so two otherwise identical requests are
        /// still told apart by their identifiers.
        /// </summary>
        public NodeReaderRequest(NodePropertyMetadata propertyMetadata, NodeFilterMetadataBase filterBase, ILog log, bool forcedReadOut = false)
            : this(propertyMetadata, filterBase, Guid.NewGuid(), log, forcedReadOut)
        {
        }

        public IEnumerable<IEnumerable<IBuildable<IAdapter>>> GetBuildersSequences(ICommunicationHolder communicationHolder)
        {
            Log.Trace("Entering");
            var builderSequence = new List<IBuildable<IAdapter>>();

            Log.Trace($"Building activity sequence for protocol:{communicationHolder.Protocol}");
            // The cast yields null when Filters is null or is any other filter type. In that case
            // an empty sequence is returned and no progress is attached.
            var nodeIdFilter = Filters as NodeFilterMetadata<List<NodeId>>;
            if (nodeIdFilter == null)
            {
                Log.Trace($"No {nameof(NodeFilterMetadataBase)} is send to the request. No activity sequence is created");
                return new List<List<IBuildable<IAdapter>>>() { builderSequence };
            }

            if (communicationHolder.Protocol == Protocols.Iso15765) //TEA2Plus
            {
                BuildForTea2Plus(communicationHolder, builderSequence, nodeIdFilter);
            }

            if (communicationHolder.Protocol == Protocols.J1708) //TEA2
            {
                BuildForTea2(communicationHolder, builderSequence, nodeIdFilter);
            }

            if (communicationHolder.Protocol == Protocols.J1939)
            {
                BuildForJ1939(communicationHolder, builderSequence, nodeIdFilter);
            }

            // Runs after the protocol branch so that every builder added, whichever branch added
            // it, gets progress wiring. When the protocol matched no branch this runs on an empty
            // list.
            AddProgressToAllBuilders(builderSequence);

            Log.Trace("Leaving");
            return new List<List<IBuildable<IAdapter>>>() { builderSequence };
        }

        private void BuildForJ1939(ICommunicationHolder communicationHolder, List<IBuildable<IAdapter>> builderSequence, NodeFilterMetadata<List<NodeId>> nodeIdFilter)
        {
            // Builds one node reader that carries the request's own Identifier, so its results are
            // attributed directly to this request.
            builderSequence.Add(((IAdapterBuilderBase)communicationHolder.ProtocolAdapterFactory.NodeReaderAdapterBuilder(communicationHolder.ApciFactoryRequests)
                .WithProperties(Properties).WithFilters(nodeIdFilter.NodeFilter))
                .WithForcedReadOut(ForcedReadOut).WithIdentifiers(Identifier, CorrelationId).WithCache(communicationHolder.Cache));
        }

        private void BuildForTea2Plus(ICommunicationHolder communicationHolder, List<IBuildable<IAdapter>> builderSequence, NodeFilterMetadata<List<NodeId>> nodeIdFilter)
        {
            builderSequence.Add(((IAdapterBuilderBase)communicationHolder.ProtocolAdapterFactory.NodeReaderAdapterBuilder(communicationHolder.ApciFactoryRequests)
                .WithProperties(Properties).WithFilters(nodeIdFilter.NodeFilter))
                .WithForcedReadOut(ForcedReadOut).WithIdentifiers(Identifier, CorrelationId).WithCache(communicationHolder.Cache));
        }

        private void BuildForTea2(ICommunicationHolder communicationHolder, List<IBuildable<IAdapter>> builderSequence, NodeFilterMetadata<List<NodeId>> nodeIdFilter)
        {
            var subject = new Subject<IResponse>();
            // Skips J1708 only when a filter is given and none of its nodes is J1708. For example,
            // a filter holding just one Iso15765 node adds nothing, while an empty filter adds
            // both builders.
            if (nodeIdFilter.NodeFilter.Any() &&
                !nodeIdFilter.NodeFilter.Where(node => node.Protocol == Protocols.J1708).ToList().Any())
            {
                return;
            }

            // The node reader is stamped with a new Guid instead of Identifier, so only the
            // parameter reader below reports under the request's Identifier. Both share
            // CorrelationId.
            IAdapterBuilderBase nodeReaderBuilder = ((IAdapterBuilderBase)communicationHolder.ProtocolAdapterFactory
                .NodeReaderAdapterBuilder(communicationHolder.ApciFactoryRequests).WithProperties(Properties)
                .WithFilters(nodeIdFilter.NodeFilter))
                    .WithIdentifiers(Guid.NewGuid(), CorrelationId).WithCache(communicationHolder.Cache)
                    .WithForcedReadOut(ForcedReadOut).WithSubscriber(subject);

            // Observes the same subject the node reader publishes to, which connects the two
            // builders. It only asks for the identification-number property of the one chassis-id
            // code.
            IAdapterBuilderBase parameterReader = ((IAdapterBuilderBase)communicationHolder.ProtocolAdapterFactory
                .ParameterReaderAdapterBuilder(communicationHolder.ApciFactoryRequests)
                .WithProperties(new ParameterReaderPropertyMetadata(ParameterProperties.IdentificationNumber))
                .WithFilters(new List<string>() { ChassisIdParamCode })
                .WithObserver(subject))
                .WithCache(communicationHolder.Cache).WithForcedReadOut(ForcedReadOut)
                .WithIdentifiers(Identifier, CorrelationId);
            // The node reader is added before the parameter reader that observes its subject.
            builderSequence.Add(nodeReaderBuilder);
            builderSequence.Add(parameterReader);
        }

        public override ISubscriptionProxy GetSubscriptionProxy(IActivityAgent activityAgent)
        {
            // The progress merger follows the request's shared ProgressStatus. The TEA2 merger
            // uses Identifier, which on J1708 is carried only by the parameter reader.
            var progressMerger = new ProgressMerger(RequestProgressStatus, CorrelationId);
            var tea2ChassisIdAndVinMerger = new Tea2ChassisIdAndVinMerger(
                activityAgent, Identifier, CorrelationId, Log);

            return new CompositeMerger(new List<ISubscriptionProxy>
            {
                progressMerger,
                tea2ChassisIdAndVinMerger
            });
        }
    }
}
