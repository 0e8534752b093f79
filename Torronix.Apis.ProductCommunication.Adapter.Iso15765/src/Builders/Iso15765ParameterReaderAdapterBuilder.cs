/*
 * Builds one of two parameter reader adapters: one for a single node, or one for a whole set of
 * nodes. Nodes come from two places: WithNodes replaces the collected list with a copy, and node
 * reader responses pushed through WithObserver's subject append to it, so calling WithNodes after
 * responses have arrived drops them. At Build, a NodeNameId set through WithNode selects the
 * matching collected node and produces a single-node request. Without one, every collected node
 * goes into a vehicle-wide request, and at least one is required. Both paths attach read flags
 * that GetParameterProperties translates from the property metadata, and both use the same
 * optional context and filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Adapter.Iso15765.Extensions;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.ISO15765;
using ApciParameterProperties = Torronix.ApciPlus.Architecture.Commands.ParameterRequest.ParameterProperties;
using ReaderParameterProperties = Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties.ParameterProperties;

namespace Torronix.Apis.ProductCommunication.Adapter.Iso15765.Builders
{
    internal class Iso15765ParameterReaderAdapterBuilder : AdapterBuilderBase, IParameterReaderAdapterBuilder
    {
        /// <summary>
        /// Instance of <see cref="ParameterReaderPropertyMetadata"/> 
        /// </summary>
        private ParameterReaderPropertyMetadata propertyMetadata;

        /// <summary>
        /// A collection of programming <see cref="Node"/>
        /// </summary>
        private List<Node> nodes;

        /// <summary>
        /// Instance of <see cref="NodeId"/> 
        /// </summary>
        private NodeId nodeId;

        /// <summary>
        /// Controls the apci subscription.
        /// </summary>
        private ISubject<IParameterResults> apciSubject;

        /// <summary>
        /// Field to store <see cref="ParameterContext"/>
        /// </summary>
        private ParameterContext context;

        /// <summary>
        /// Filter 
        /// </summary>
        private IParametersFilter parameterFilter;

        /// <summary>
        /// Constructor
        /// </summary>
        internal Iso15765ParameterReaderAdapterBuilder(IApciFactoryRequests parameterReaderRequest)
            : base(parameterReaderRequest)
        {
            // Starts empty so that observer deliveries can append at once and Build can test Any
            // without a null check.
            nodes = new List<Node>();
        }

        /// <inheritdoc/>
        public IParameterReaderAdapterBuilder WithNodes(List<Node> nodeFilter)
        {
            if (nodeFilter == null)
            {
                throw new ArgumentNullException(nameof(nodeFilter));
            }

            // A copy is taken, so later changes to the caller's list have no effect. It also
            // replaces any nodes the observer has already added.
            nodes = new List<Node>(nodeFilter);
            return this;
        }

        /// <inheritdoc/>
        public IParameterReaderAdapterBuilder WithNode(NodeId nodeId)
        {
            if (nodeId == null)
            {
                // A null id is ignored and keeps any id set earlier. If none was set, Build takes
                // the all-nodes path.
                return this;
            }

            if (!(nodeId is NodeNameId))
            {
                // Only NodeNameId is accepted as a single-node selector; other NodeId subtypes are
                // refused at once.
                throw new WrongTypeOfNodeException($"Node id {nodeId.Id} has a wrong type");
            }

            this.nodeId = nodeId;
            return this;
        }

        /// <inheritdoc />
        public IParameterReaderAdapterBuilder WithAPCISubscription(ISubject<IParameterResults> apciSubject)
        {
            // Stored as given and handed to whichever adapter Build creates; no null check is
            // made.
            this.apciSubject = apciSubject;
            return this;
        }

        /// <inheritdoc />
        public IParameterReaderAdapterBuilder WithObserver(ISubject<IResponse> observer)
        {
            // The subscription starts now and keeps running. Only Iso15765NodeReaderResponse
            // messages add nodes, any other response is ignored, and duplicates are not removed.
            observer.Subscribe(
                result =>
                {
                    if (result is Iso15765NodeReaderResponse nodeReaderResponse)
                    {
                        nodes.AddRange(nodeReaderResponse.NodeResults);
                    }
                },
                error =>
                {
                },
                () =>
                {
                });
             return this;
        }

        /// <inheritdoc/>
        public IParameterReaderAdapterBuilder WithFilters(List<string> parameterFilter)
        {
            if (parameterFilter == null)
            {
                throw new ArgumentNullException(nameof(parameterFilter));
            }

            // WithFilters and WithTransferables write the same field, so whichever is called last
            // decides the filter. If neither is called, null is passed to the factory.
            this.parameterFilter = new ParametersFilter(parameterFilter);
            return this;
        }

        /// <inheritdoc/>
        public IParameterReaderAdapterBuilder WithTransferables()
        {
            this.parameterFilter = new TransferableParameterFilter();
            return this;
        }

        /// <inheritdoc/>
        public IParameterReaderAdapterBuilder WithProperties(ParameterReaderPropertyMetadata properties)
        {
            // Metadata is optional for Build, because GetParameterProperties falls back to a
            // default, but passing null here is refused.
            propertyMetadata = properties ?? throw new ArgumentNullException(nameof(properties));
            return this;
        }

        /// <inheritdoc/>
        public IParameterReaderAdapterBuilder WithParameterContext()
        {
            // Without this call the context stays null and null is passed to the factory requests.
            context = new ParameterContext { Scope = ParameterContextScope.Complete };
            return this;
        }

        /// <inheritdoc />
        public override IAdapter Build()
        {
            Log.Trace("Entering");

            // A selected node id decides between the single-node path and the vehicle path.
            if (nodeId != null)
            {
                // use node
                var progNode = nodes.FirstOrDefault(n => n.NodeId.Equals(nodeId));
                // Nodes are matched with NodeId.Equals and the first match wins. If no collected
                // node matches, an ArgumentNullException naming progNode is thrown.
                if (progNode == null)
                {
                    throw new ArgumentNullException(nameof(progNode));
                }

                var reqModel = ApciFactoryRequests.GetParameterRequest(progNode, context, parameterFilter);
                // The cast holds because GetParameterProperties returns an ApciParameterProperties
                // instance on every path.
                reqModel.Properties = (ApciParameterProperties)GetParameterProperties();
                var adapter = new Iso15765ParameterReaderAdapter(ApciFactoryRequests.Log, reqModel, progNode, apciSubject, Identifier, CorrelationID, Progress);
                Log.Trace("Leaving");

                return adapter;
            }

            // use nodes
            if (!nodes.Any())
            {
                // Reached only when no node id was selected; an empty collection stops the build
                // here.
                throw new ArgumentException("Tea2Plus nodes are missing", nameof(nodes));
            }

            IVehicleParameterRequest vehicleRequest = ApciFactoryRequests.
                GetVehicleParameterRequest(nodes, context, parameterFilter);
            vehicleRequest.Properties = (ApciParameterProperties)GetParameterProperties();
            // The same node list goes both into the request and into the adapter itself.
            var vehicleAdapter = new Iso15765VehicleParameterReaderAdapter(ApciFactoryRequests.Log,
                vehicleRequest, apciSubject, Identifier, CorrelationID, Progress, nodes);
            Log.Trace("Leaving");

            return vehicleAdapter;
        }

        /// <summary>
        /// Translates reader property bits into request flags. NoFaultResolving takes priority: it
        /// sets Flags to Online alone and skips every other test. Otherwise ForceReading, GroupRead
        /// and ReadOnlyFromCache each OR in Force, OnlineExecute and Cached; for example,
        /// ForceReading with ReadOnlyFromCache gives Force and Cached.
        /// </summary>
        private IParameterProperties GetParameterProperties()
        {
            // When WithProperties was never called, a default metadata object built from
            // ForThesePropertiesOnly is tested in the same way as supplied metadata.
            var topLevelParameterReaderProperties = propertyMetadata ??
                                                    new ParameterReaderPropertyMetadata(ReaderParameterProperties
                                                        .ForThesePropertiesOnly);

            var parameterProperties = new ApciParameterProperties();
            // Each test requires every bit of the named value to be present, not just any one of
            // them.
            if ((topLevelParameterReaderProperties.ParameterProperties &
                 ReaderParameterProperties.NoFaultResolving) == ReaderParameterProperties.NoFaultResolving)
            {
                parameterProperties.Flags = ParameterProperty.Online;
                return parameterProperties;
            }

            if ((topLevelParameterReaderProperties.ParameterProperties & ReaderParameterProperties.ForceReading) ==
                ReaderParameterProperties.ForceReading)
            {
                parameterProperties.Flags |= ParameterProperty.Force;
            }

            if ((topLevelParameterReaderProperties.ParameterProperties & ReaderParameterProperties.GroupRead) ==
                ReaderParameterProperties.GroupRead)
            {
                parameterProperties.Flags |= ParameterProperty.OnlineExecute;
            }

            if ((topLevelParameterReaderProperties.ParameterProperties & ReaderParameterProperties.ReadOnlyFromCache) ==
                ReaderParameterProperties.ReadOnlyFromCache)
            {
                parameterProperties.Flags |= ParameterProperty.Cached;
            }

            return parameterProperties;
        }
    }
}
