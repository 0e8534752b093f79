using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.SubscriptionProxies;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests
{
    /// <summary>
    /// Reads a list of parameter codes, optionally restricted to one node, as a two-step sequence.
    /// A node reader identifies the product and publishes into a Subject. A parameter reader
    /// observes that subject and reads the requested codes and properties for the partner. The
    /// result is always a single sequence with progress attached. If building the parameter reader
    /// throws WrongTypeOfNodeException, the sequence keeps only the node reader.
    /// GetSubscriptionProxy merges progress with per-code parameter results.
    /// </summary>
    internal sealed class ParameterReaderRequest : RequestBase, IBuildersSequence
    {
        public List<string> ParameterCodeList { get; }

        public string PartnerId { get; }

        public ParameterReaderPropertyMetadata Properties { get; }

        /// <summary>
        /// Optional; a null value is passed to WithNode as it is.
        /// </summary>
        public NodeId NodeFilter { get; }

        /// <summary>
        /// The id becomes both Identifier and CorrelationId. The filterBase list is kept as
        /// ParameterCodeList, which both the builder and the merger use.
        /// </summary>
        internal ParameterReaderRequest(ParameterReaderPropertyMetadata propertyMetadata, string partnerId, List<string> filterBase, Guid id, ProgressStatus progressStatus, ILog log, NodeId nodeFilter = null)
            : base(progressStatus, id, log)
        {
            PartnerId = partnerId;
            Properties = propertyMetadata;
            ParameterCodeList = filterBase;
            Identifier = id;
            CorrelationId = id;
            NodeFilter = nodeFilter;
        }

        internal ParameterReaderRequest(ParameterReaderPropertyMetadata propertyMetadata, string partnerId, List<string> filterBase, Guid id, ILog log, NodeId nodeFilter = null)
            : this(propertyMetadata, partnerId, filterBase, id, new ProgressStatus(), log, nodeFilter)
        {
        }

        public IEnumerable<IEnumerable<IBuildable<IAdapter>>> GetBuildersSequences(ICommunicationHolder communicationHolder)
        {
            Log.Trace("Entering");
            var builderSequence = new List<IBuildable<IAdapter>>();
            Log.Trace($"Building activity sequence for protocol: {communicationHolder.Protocol}");

            // Shared by the node reader, as subscriber, and the parameter reader, as observer.
            // This is how the two builders are linked.
            var subject = new Subject<IResponse>();

            // Always added, whatever the protocol, and stamped with a new Guid, so only the
            // parameter reader reports under Identifier.
            IAdapterBuilderBase nodeReaderBuilder = ((IAdapterBuilderBase)communicationHolder.ProtocolAdapterFactory.NodeReaderAdapterBuilder(communicationHolder.ApciFactoryRequests)
                                                                                          .WithProperties(new NodePropertyMetadata(NodeProperties.Identify)))
                                                                                          .WithSubscriber(subject)
                                                                                          .WithCache(communicationHolder.Cache)
                                                                                          .WithIdentifiers(Guid.NewGuid(), CorrelationId);
            builderSequence.Add(nodeReaderBuilder);

            // When WrongTypeOfNodeException is thrown while the parameter reader is being built,
            // the exception is only traced. The sequence then carries just the node reader, and no
            // error reaches the caller.
            try
            {
                IAdapterBuilderBase builder =
                    ((IAdapterBuilderBase)communicationHolder.ProtocolAdapterFactory
                        .ParameterReaderAdapterBuilder(communicationHolder.ApciFactoryRequests).WithNode(NodeFilter)
                        .WithFilters(ParameterCodeList).WithObserver(subject).WithProperties(Properties))
                        .WithPartnerId(PartnerId)
                        .WithIdentifiers(Identifier, CorrelationId);
                builderSequence.Add(builder);
            }
            catch (WrongTypeOfNodeException noNode)
            {
                Log.Trace(noNode.Message);
            }

            // Runs whether or not the parameter reader was added, so progress covers whatever
            // builders ended up in the sequence.
            AddProgressToAllBuilders(builderSequence);
            Log.Trace("Leaving");
            return new List<List<IBuildable<IAdapter>>>() { builderSequence };
        }

        public override ISubscriptionProxy GetSubscriptionProxy(IActivityAgent activityAgent)
        {
            // The parameter merger receives ParameterCodeList, so it works on the same codes the
            // builder was filtered with, keyed on the same Identifier and CorrelationId.
            var progressMerger = new ProgressMerger(RequestProgressStatus, CorrelationId, Log);
            var parameterReaderMerger = new ParameterReaderMerger(activityAgent, Identifier, CorrelationId,
                ParameterCodeList, Log);

            return new CompositeMerger(new List<ISubscriptionProxy>
            {
                progressMerger,
                parameterReaderMerger
            });
        }
    }
}
