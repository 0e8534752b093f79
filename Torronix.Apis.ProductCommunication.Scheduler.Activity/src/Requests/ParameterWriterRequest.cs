/*
 * Builds the three-step adapter sequence that writes vehicle parameters, and the merger that turns
 * its results into progress and write outcomes. GetBuildersSequences creates two Reactive subjects
 * and hands each one to a producer builder and to its consumers. The node reader publishes node
 * responses that both the parameter reader and the writer observe. The parameter reader publishes
 * parameter results that the writer consumes. Every builder carries the request's CorrelationId.
 * Only the writer carries the request's own Identifier, which is also the identifier passed to
 * ParameterWriterMerger.
 */
namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Subjects;
    using Adapter.Common.Interfaces;
    using Adapter.Common.Interfaces.VehicleAdapter;
    using ApciPlus.Architecture.Results;
    using Infrastructure.Messages.Common;
    using Infrastructure.Messages.Common.Properties;
    using Infrastructure.Messages.Interfaces;
    using Interfaces;
    using Logging;
    using SubscriptionProxies;
    using Torronix.Apis.Domain.Parameters;

    internal sealed class ParameterWriterRequest : RequestBase, IBuildersSequence
    {
        /// <summary>
        /// The parameter reader gets only the ParameterCode of each entry as its filter, while the
        /// writer and the merger get the whole list.
        /// </summary>
        public List<Parameter> Parameters { get; }

        public string PartnerId { get; }

        /// <summary>
        /// The other two constructors chain here, supplying a fresh ProgressStatus and, for the
        /// public one, a new Guid that becomes both Identifier and CorrelationId.
        /// </summary>
        internal ParameterWriterRequest(
            List<Parameter> parameters,
            string partnerId,
            Guid id,
            ProgressStatus progress,
            ILog log)
            : base(progress, id, log)
        {
            this.Parameters = parameters;
            this.PartnerId = partnerId;
            this.Log = log;
        }

        internal ParameterWriterRequest(List<Parameter> parameters, string partnerId, Guid id, ILog log)
            : this(parameters, partnerId, id, new ProgressStatus(), log)
        {
        }

        public ParameterWriterRequest(List<Parameter> parameters, string partnerId, ILog log)
            : this(parameters, partnerId, Guid.NewGuid(), log)
        {
        }

        public IEnumerable<IEnumerable<IBuildable<IAdapter>>> GetBuildersSequences(ICommunicationHolder communicationHolder)
        {
            this.Log.Trace("Entering");
            var builderSequence = new List<IBuildable<IAdapter>>();
            // This one subject is the node reader's subscriber and an observer input to both later
            // builders, so all three see the same node responses.
            var nodeReaderResult = new Subject<IResponse>();

            try
            {
                this.Log.Trace($"Building activity sequence for protocol:{communicationHolder.Protocol}");

                // The node reader gets a fresh Guid, so its results are linked to this request
                // only through CorrelationId.
                var parameterWriterReadRequest = (IAdapterBuilderBase)communicationHolder
                    .ProtocolAdapterFactory
                    .NodeReaderAdapterBuilder(communicationHolder.ApciFactoryRequests)
                    .WithProperties(new NodePropertyMetadata(NodeProperties.ExternalParameterProperties))
                    .WithSubscriber(nodeReaderResult)
                    .WithCache(communicationHolder.Cache)
                    .WithIdentifiers(Guid.NewGuid(), this.CorrelationId);

                builderSequence.Add(parameterWriterReadRequest);

                // The parameter reader publishes into this subject and the writer subscribes to
                // it, so the writer works from the values the reader fetched.
                var parameterReaderResult = new Subject<IParameterResults>();

                var parameterReaderBuilder = (IAdapterBuilderBase)communicationHolder
                    .ProtocolAdapterFactory
                    .ParameterReaderAdapterBuilder(communicationHolder.ApciFactoryRequests)
                    .WithProperties(new ParameterReaderPropertyMetadata(ParameterProperties.ApciParameterProperties))
                    .WithFilters(this.Parameters.Select(x => x.ParameterCode).ToList())
                    .WithObserver(nodeReaderResult)
                    .WithAPCISubscription(parameterReaderResult)
                    .WithParameterContext()
                    .WithPartnerId(this.PartnerId)
                    .WithIdentifiers(Guid.NewGuid(), this.CorrelationId);

                builderSequence.Add(parameterReaderBuilder);

                // The writer gets both subjects, the full Parameters list and the request's own
                // Identifier.
                var vehicleParameterWriterBuilder = (IAdapterBuilderBase)communicationHolder
                    .ProtocolAdapterFactory
                    .VehicleParameterWriterAdapterBuilder(communicationHolder.ApciFactoryRequests)
                    .WithParameterReaderAPCISubscription(parameterReaderResult)
                    .WithNodeReaderObserver(nodeReaderResult)
                    .WithFilters(this.Parameters)
                    .WithPartnerId(this.PartnerId)
                    .WithIdentifiers(this.Identifier, this.CorrelationId);

                builderSequence.Add(vehicleParameterWriterBuilder);
                this.Log.Trace("Vehicle parameter writer request created");
            }
            catch (NotImplementedException)
            {
                // A factory that throws NotImplementedException for this protocol yields an empty
                // outer list, so no sequence runs and no progress sub-statuses are registered.
                return new List<List<IBuildable<IAdapter>>>();
            }

            // Sub-statuses are added only after all three builders exist, so the request progress
            // gets exactly one child per builder (three here).
            this.AddProgressToAllBuilders(builderSequence);
            this.Log.Trace("Leaving");
            return new List<List<IBuildable<IAdapter>>>
                       {
                           builderSequence
                       };
        }

        public override ISubscriptionProxy
            GetSubscriptionProxy(IActivityAgent activityAgent)
        {
            // The progress merger reports the RequestProgressStatus, whose children were attached
            // to the builders in GetBuildersSequences.
            var progressMerger = new ProgressMerger(
                this.RequestProgressStatus,
                this.CorrelationId,
                this.Log);
            var parameterWriterMerger = new ParameterWriterMerger(
                activityAgent,
                this.Identifier,
                this.CorrelationId,
                this.Parameters,
                this.Log);

            // The composite holds both mergers, so one proxy yields both progress updates and
            // parameter write results.
            var subscriptionProxy = new CompositeMerger(new List<ISubscriptionProxy>
                                                            {
                                                                progressMerger,
                                                                parameterWriterMerger
                                                            });
            return subscriptionProxy;
        }
    }
}
