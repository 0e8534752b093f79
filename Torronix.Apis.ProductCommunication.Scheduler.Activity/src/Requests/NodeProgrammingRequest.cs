/*
 * Turns the request's node programming packages into one ordered list of adapter builders, and
 * picks the path from the communication holder's protocol. For ISO15765, each Tea2Plus package
 * becomes one programmer builder. For ISOCAN, the Tea2 packages are wrapped with a node reader,
 * broadcast disable and enable steps, an optional traffic step, per-node parameter reads and a
 * normal-mode step. Subjects created while building link builders in the list, and
 * GetSubscriptionProxy pairs progress merging with forwarding to the activity agent.
 */
namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reactive.Subjects;

    using Infrastructure.Messages.Common;
    using Infrastructure.Messages.Common.ProgrammingPackages;
    using Infrastructure.Messages.Interfaces;

    using Logging;

    using ProductCommunication.Adapter.Common;
    using ProductCommunication.Adapter.Common.Interfaces;
    using ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;

    using ApciPlus.Architecture.Results;

    using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
    using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;

    using Interfaces;

    using SubscriptionProxies;

    /// <summary>
    /// Attempts to prepare ECU nodes for firmware programming.
    /// Expects one package per node or none (node is completed by default).
    /// The actual software programming per node is not part of this request.
    /// </summary>
    internal class NodeProgrammingRequest : RequestBase, IBuildersSequence
    {
        /// <summary>
        /// Holds packages of mixed subtypes; each build path keeps only its own subtype through
        /// OfType, so packages of the other subtype are ignored for that protocol.
        /// </summary>
        private readonly IEnumerable<NodeProgrammingPackage> softwarePackages;

        /// <summary>
        /// Only the Tea2Plus path uses this, to find the node whose NodeId matches a package's
        /// node; the Tea2 path passes the package's own Node instead.
        /// </summary>
        private readonly IReadOnlyCollection<Domain.Products.Node> productNodes;

        /// <summary>
        /// Keyed by content reference; the Tea2Plus path hands over the whole map, while the Tea2
        /// path resolves each package's own references through it.
        /// </summary>
        private readonly Dictionary<string, Stream> contentReferences;

        /// <summary>
        /// When true, the Tea2 path leaves out the traffic builder and tells every programmer
        /// builder to override to low-speed programming.
        /// </summary>
        private readonly bool forceLowSpeedProgramming;

        /// <summary>
        /// Never null after construction, because a new ErrorGate replaces a null argument; every
        /// programmer builder on both paths receives this same gate.
        /// </summary>
        private readonly IErrorGate errorGate;

        /// <inheritdoc />
        public string PartnerId { get; }

        /// <summary>
        /// Creates an instance of the node programming request
        /// </summary>
        /// <param name="partnerId">Partner id</param>
        /// <param name="progressStatus">Progress status</param>
        /// <param name="id">Request ID/GUID</param>
        /// <param name="contentReferences">Map of content/software references to that content</param>
        /// <param name="softwarePackages">The software packages to be used with the programming activity</param>
        /// <param name="productNodes">A list of all nodes of the product being communicated with.</param>
        /// <param name="log">Log instance</param>
        /// <param name="forceLowSpeedProgramming">Force node programming sessions in Low Speed mode even if a High Speed mode is available</param>
        /// <param name="errorGate">The errorGate used, if null a default gate will</param>
        public NodeProgrammingRequest(
            string partnerId,
            ProgressStatus progressStatus,
            System.Guid id,
            Dictionary<string, Stream> contentReferences,
            IEnumerable<NodeProgrammingPackage> softwarePackages,
            IReadOnlyCollection<Domain.Products.Node> productNodes,
            ILog log,
            bool forceLowSpeedProgramming = false,
            IErrorGate errorGate = null)
            : base(progressStatus, id, log)
        {
            this.PartnerId = partnerId;
            this.contentReferences = contentReferences;
            this.productNodes = productNodes;
            this.softwarePackages = softwarePackages;
            this.forceLowSpeedProgramming = forceLowSpeedProgramming;
            this.errorGate = errorGate ?? new ErrorGate();
        }

        /// <inheritdoc/>
        public IEnumerable<IEnumerable<IBuildable<IAdapter>>> GetBuildersSequences(
            Interfaces.ICommunicationHolder communicationHolder)
        {
            Log.Trace();

            var builderSequence = new List<IBuildable<IAdapter>>();

            Log.Trace($"Building activity sequence for protocol: {communicationHolder.Protocol}");

            // Any other protocol adds no builders here, so the returned sequence holds no steps
            // from this method.
            if (communicationHolder.Protocol == Domain.Products.Protocols.ISO15765)
            {
                this.BuildForTea2Plus(communicationHolder, builderSequence, this.errorGate);
            }
            else if (communicationHolder.Protocol == Domain.Products.Protocols.ISOCAN)
            {
                this.BuildForTea2(communicationHolder, builderSequence, this.errorGate);
            }

            // Add a few general properties to each adapter builder in the sequence.
            // These are adapter properties and not node-specific properties.
            this.AddProgressToAllBuilders(builderSequence);

            Log.Trace();
            // The outer list always has exactly one element, so all steps, across every node, form
            // a single ordered sequence.
            return new List<List<IBuildable<IAdapter>>> { builderSequence };
        }

        private void BuildForTea2Plus(
            Interfaces.ICommunicationHolder communicationHolder,
            ICollection<IBuildable<IAdapter>> builderSequence,
            IErrorGate errorGate)
        {
            // Each package yields exactly one builder, in package order; with no Tea2Plus packages
            // the list gets nothing from this path.
            var tea2PlusNodePackages = softwarePackages.OfType<Tea2PlusNodeProgrammingPackage>();

            foreach (var nodePackage in tea2PlusNodePackages)
            {
                // Always program node with spec and references programmer adapter:
                var adapterBuilder = ((IAdapterBuilderBase)communicationHolder.ProtocolAdapterFactory.EswProgrammerAdapterBuilder(communicationHolder.ApciFactoryRequests)
                    .WithProgrammingSpecificationXml(nodePackage.SoftwarePackageXml)
                    .WithNode(this.productNodes.FirstOrDefault(n => n.NodeId.Equals(nodePackage.Node.NodeId)))
                    .AddStreamReferences(this.contentReferences)
                    .WithErrorGate(errorGate))
                    .WithIdentifiers(Identifier, CorrelationId)
                    .WithPartnerId(PartnerId);

                builderSequence.Add(adapterBuilder);
            }
        }

        private void BuildForTea2(
            Interfaces.ICommunicationHolder communicationHolder,
            ICollection<IBuildable<IAdapter>> builderSequence,
            IErrorGate errorGate)
        {
            // Materialised once so that the Any check and the loop below share one enumeration.
            var tea2NodePackages = softwarePackages.OfType<Tea2NodeProgrammingPackage>().ToList();

            // With no Tea2 packages the method returns before adding the node reader or any
            // broadcast step, leaving the sequence untouched.
            if (!tea2NodePackages.Any())
            {
                return;
            }

            // One subject is shared by the node reader and every broadcast builder, so broadcast
            // steps observe the reader's node responses.
            var nodeObservable = new Subject<IResponse>();

            // Resulting order for two packages, the first with transferables and low speed not
            // forced: reader, broadcast off, traffic, then read, broadcast off, program and normal
            // mode for the first, then broadcast off, program and normal mode for the second, then
            // broadcast on, for 11 builders.
            builderSequence.Add(this.GetNodeReaderBuilder(communicationHolder, nodeObservable));
            builderSequence.Add(this.CreateBroadcastBuilder(communicationHolder, false, nodeObservable));

            // Traffic mode builder has to be added after BroadcastAdapters is disabled otherwise it kicks the ECU
            // out of programming session.
            if (!this.forceLowSpeedProgramming)
            {
                builderSequence.Add(this.GetTrafficBuilder(communicationHolder));
            }

            foreach (Tea2NodeProgrammingPackage nodePackage in tea2NodePackages)
            {
                // A fresh subject per node keeps each programmer subscribed only to the parameter
                // reads of its own node.
                var parameterResultsSubject = new Subject<IParameterResults>();

                // A parameter reader step is added only when the package has transferables,
                // matching the programmer, which subscribes to the subject under the same
                // condition.
                if (nodePackage.Transferables.Any())
                {
                    builderSequence.Add(
                        this.GetReadTransferablesBuilder(communicationHolder, nodePackage, parameterResultsSubject));
                }
                
                // Add broadcast builder to disable enabled broadcasts between node native commands
                builderSequence.Add(this.CreateBroadcastBuilder(communicationHolder, false, nodeObservable));

                builderSequence.Add(this.GetProgramNodeBuilder(communicationHolder, errorGate, nodePackage, parameterResultsSubject));
                builderSequence.Add(this.GetSetEcuNormalModeBuilder(communicationHolder, nodePackage));
            }

            // The single enabling step comes after every node is programmed and set to normal
            // mode, turning broadcasts back on.
            builderSequence.Add(this.CreateBroadcastBuilder(communicationHolder, true, nodeObservable));
        }

        /// <summary>
        /// Carries only the request identifiers; no node or package data is attached.
        /// </summary>
        private IAdapterBuilderBase GetTrafficBuilder(Interfaces.ICommunicationHolder communicationHolder)
        {
            return ((IAdapterBuilderBase)communicationHolder.ProtocolAdapterFactory.TrafficAdapterBuilder(communicationHolder.ApciFactoryRequests)).WithIdentifiers(Identifier, CorrelationId);
        }

        /// <summary>
        /// Reads the PartNumber property, pushes the responses into the given subject and uses the
        /// holder's cache; it gets a new Guid rather than the request Identifier, while keeping the
        /// CorrelationId.
        /// </summary>
        private IAdapterBuilderBase GetNodeReaderBuilder(
            Interfaces.ICommunicationHolder communicationHolder,
            Subject<IResponse> observer)
        {
            return ((IAdapterBuilderBase)communicationHolder.ProtocolAdapterFactory
                    .NodeReaderAdapterBuilder(communicationHolder.ApciFactoryRequests)
                .WithProperties(new NodePropertyMetadata(NodeProperties.PartNumber)))
                .WithSubscriber(observer)
                .WithCache(communicationHolder.Cache)
                .WithIdentifiers(System.Guid.NewGuid(), CorrelationId);
        }

        /// <summary>
        /// Targets the package's own node, returning it to normal mode after its programming step.
        /// </summary>
        private IAdapterBuilderBase GetSetEcuNormalModeBuilder(
            Interfaces.ICommunicationHolder communicationHolder,
            Tea2NodeProgrammingPackage nodePackage)
        {
            return ((IAdapterBuilderBase)communicationHolder.ProtocolAdapterFactory
                .SetEcuInNormalModeAdapterBuilder(communicationHolder.ApciFactoryRequests)
                .WithNode(nodePackage.Node))
                .WithIdentifiers(Identifier, CorrelationId);
        }

        private IEswProgrammerAdapterBuilder GetProgramNodeBuilder(
            Interfaces.ICommunicationHolder communicationHolder,
            IErrorGate errorGate,
            Tea2NodeProgrammingPackage nodePackage,
            Subject<IParameterResults> apciSubject)
        {
            // The builder is returned as its programmer interface; the calls below configure it
            // before it is returned.
            var adapterBuilder = communicationHolder.ProtocolAdapterFactory
                .EswProgrammerAdapterBuilder(communicationHolder.ApciFactoryRequests)
                .WithNode(nodePackage.Node)
                .WithErrorGate(errorGate);

            // Transferables are passed on together with the subject that the parameter reader for
            // this node fills.
            if (nodePackage.Transferables.Any())
            {
                adapterBuilder.AddTransferableParameters(nodePackage.Transferables)
                    .WithParameterReaderAPCISubscription(apciSubject);
            }

            ((IAdapterBuilderBase)adapterBuilder.SetShouldOverrideToLowSpeedProgramming(this.forceLowSpeedProgramming)
                .AddStreamReferences(
                    nodePackage.SoftwarePackageReferences.Select(p => new { p.Key, Value = this.contentReferences.FirstOrDefault(x => x.Key.Equals(p.Value)).Value })
                        .ToDictionary(t => t.Key, t => t.Value))).WithIdentifiers(Identifier, CorrelationId).WithPartnerId(PartnerId);

            return adapterBuilder;
        }

        private IAdapterBuilderBase GetReadTransferablesBuilder(
            Interfaces.ICommunicationHolder communicationHolder,
            Tea2NodeProgrammingPackage nodePackage,
            Subject<IParameterResults> apciSubject)
        {
            // The node is set both by its NodeId and as a one-element node list.
            var parameterReaderBuilder = communicationHolder.ProtocolAdapterFactory.ParameterReaderAdapterBuilder(communicationHolder.ApciFactoryRequests)
                .WithNode(nodePackage.Node.NodeId)
                .WithNodes(
                    new List<Domain.Products.Node> { nodePackage.Node });
            // Filters limit reading to the package's transferable parameter codes with the
            // ReadSingle property, and results go to the subject that this node's programmer
            // subscribes to; like the node reader, it gets a new Guid as identifier.
            return ((IAdapterBuilderBase)parameterReaderBuilder.WithFilters(
                    nodePackage.Transferables.Select(pr => pr.ParameterCode).ToList())
                .WithAPCISubscription(apciSubject)
                .WithProperties(new ParameterReaderPropertyMetadata(ParameterProperties.ReadSingle)))
                .WithPartnerId(PartnerId)
                .WithIdentifiers(System.Guid.NewGuid(), CorrelationId);
        }

        /// <summary>
        /// The enable flag selects the step: false turns broadcasts off and true turns them back
        /// on; every broadcast builder observes the same node subject.
        /// </summary>
        private IAdapterBuilderBase CreateBroadcastBuilder(Interfaces.ICommunicationHolder communicationHolder, bool enable, Subject<IResponse> nodeObservable)
        {
            return ((IAdapterBuilderBase)communicationHolder.ProtocolAdapterFactory.BroadcastAdapterBuilder(communicationHolder.ApciFactoryRequests)
                .WithObserver(nodeObservable)
                .WithEnabled(enable))
                .WithIdentifiers(this.Identifier, this.CorrelationId);

        }

        // Gets the proxy used to handle incoming adapters.
        /// <inheritdoc/>
        public override ISubscriptionProxy GetSubscriptionProxy(IActivityAgent activityAgent)
        {
            // The composite holds the progress merger first and the forwarding proxy second, so
            // incoming adapters reach both progress tracking and the activity agent.
            var merger = new ProgressMerger(
                this.RequestProgressStatus,
                this.CorrelationId,
                this.Log);
            var subscriptionProxy = new SubscriptionProxy(activityAgent);
            return new CompositeMerger(
                new List<ISubscriptionProxy>
                    {
                        merger,
                        subscriptionProxy
                    });
        }
    }
}
