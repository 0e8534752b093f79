/*
 * Builds the adapter sequence that reads chassis identity and VIN data, choosing the steps by bus
 * protocol. On J1939 and ISO 15765 a single node reader with forced read-out is enough. On J1587 a node reader
 * passes its responses through a subject to a parameter reader that is filtered to the chassis id
 * parameter code. On any other protocol the inner sequence is empty. GetSubscriptionProxy pairs a
 * progress merger with Tea2ChassisIdAndVinMerger, which is keyed by the request's Identifier and
 * CorrelationId.
 */
namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests
{
    using System;
    using System.Collections.Generic;
    using System.Reactive.Subjects;
    using Infrastructure.Messages.Common;
    using Infrastructure.Messages.Common.Properties;
    using Infrastructure.Messages.Interfaces;
    using Interfaces;
    using Logging;
    using SubscriptionProxies;
    using Torronix.Apis.Domain.Products;
    using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
    using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;

    internal sealed class ProductIdentifierRequest : RequestBase, IBuildersSequence
    {
        /// <summary>
        /// This constant is the only filter entry given to the J1587 parameter reader.
        /// </summary>
        private const string ChassisIdParamCode = "PID237";

        public ProductIdentifierProperty Properties { get; }

        internal ProductIdentifierRequest(
            ProductIdentifierProperty propertyMetadata,
            Guid id,
            ProgressStatus progress,
            ILog log)
            : base(progress, id, log)
        {
            this.Properties = propertyMetadata;
            this.Identifier = id;
            this.CorrelationId = id;
        }

        internal ProductIdentifierRequest(ProductIdentifierProperty propertyMetadata, Guid id, ILog log)
            : this(propertyMetadata, id, new ProgressStatus(), log)
        {
        }

        public ProductIdentifierRequest(ProductIdentifierProperty propertyMetadata, ILog log)
            : this(propertyMetadata, Guid.NewGuid(), log)
        {
        }

        public IEnumerable<IEnumerable<IBuildable<IAdapter>>> GetBuildersSequences(
            ICommunicationHolder communicationHolder)
        {
            var builderSequence = new List<IBuildable<IAdapter>>();
            // On J1939 and ISO 15765 the lone node reader carries the request's own Identifier.
            // Forced read-out is set, and the configured node properties are read through the cache.
            if (communicationHolder.Protocol == Protocols.J1939 || communicationHolder.Protocol == Protocols.Iso15765)
            {
                builderSequence = new List<IBuildable<IAdapter>>
                                      {
                                          (IAdapterBuilderBase)communicationHolder
                                              .ProtocolAdapterFactory
                                              .NodeReaderAdapterBuilder(communicationHolder.ApciFactoryRequests)
                                              .WithProperties(this.Properties.NodePropertyMetadata)
                                              .WithIdentifiers(this.Identifier, this.CorrelationId)
                                              .WithCache(communicationHolder.Cache)
                                              .WithForcedReadOut(true)
                                      };
            }

            // On J1587 the node reader gets a fresh Guid and shares only CorrelationId with the
            // request.
            if (communicationHolder.Protocol == Protocols.J1587)
            {
                // The node reader publishes into this subject and the parameter reader observes
                // it, so the parameter read works from the node responses.
                var nodeReaderResult = new Subject<IResponse>();

                var nodeReader = (IAdapterBuilderBase)communicationHolder
                    .ProtocolAdapterFactory
                    .NodeReaderAdapterBuilder(communicationHolder.ApciFactoryRequests)
                    .WithProperties(this.Properties.NodePropertyMetadata)
                    .WithIdentifiers(Guid.NewGuid(), this.CorrelationId)
                    .WithCache(communicationHolder.Cache)
                    .WithSubscriber(nodeReaderResult)
                    .WithForcedReadOut(true);

                // The filter holds one code, so this reader returns at most the chassis id
                // parameter rather than every parameter.
                var parameterReader = (IAdapterBuilderBase)communicationHolder
                    .ProtocolAdapterFactory
                    .ParameterReaderAdapterBuilder(communicationHolder.ApciFactoryRequests)
                    .WithProperties(new ParameterReaderPropertyMetadata(ParameterProperties.ApciParameterProperties))
                    .WithObserver(nodeReaderResult)
                    .WithFilters(new List<string>
                                     {
                                         ProductIdentifierRequest.ChassisIdParamCode
                                     })
                    .WithCache(communicationHolder.Cache)
                    .WithIdentifiers(Guid.NewGuid(), this.CorrelationId);

                // The node reader is added before the parameter reader, matching the direction of
                // data through the subject.
                builderSequence.Add(nodeReader);
                builderSequence.Add(parameterReader);
            }

            // On an unsupported protocol the list is empty and no sub-status is added, yet the
            // outer list still holds one empty sequence. On J1587 two sub-statuses are added.
            this.AddProgressToAllBuilders(builderSequence);
            return new List<List<IBuildable<IAdapter>>>
                       {
                           builderSequence
                       };
        }

        public override ISubscriptionProxy
            GetSubscriptionProxy(IActivityAgent activityAgent)
        {
            // This merger is built from the request progress, whose children come from
            // AddProgressToAllBuilders.
            var progressMerger = new ProgressMerger(
                this.RequestProgressStatus,
                this.CorrelationId);

            // The data merger gets the request's Identifier, which is the identifier given to the
            // builder on J1939 but not to either builder on J1587.
            var tea2ChassisDataMerger = new Tea2ChassisIdAndVinMerger(
                activityAgent,
                this.Identifier,
                this.CorrelationId,
                this.Log);

            var compositeSubscription = new CompositeMerger(new List<ISubscriptionProxy>
                                                                {
                                                                    progressMerger,
                                                                    tea2ChassisDataMerger
                                                                });
            return compositeSubscription;
        }
    }
}
