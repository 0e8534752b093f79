/*
 * Builds a node reader adapter from a node id filter and a node property selection. WithFilters
 * and WithProperties only store settings. Build asks the factory for a node request, turns the
 * request's properties into a chain of responsibility typed over INodeEx and Node, and hands both
 * to the adapter. The base class cache goes along only for unfiltered reads. Any failure in Build
 * is logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Tea2Plus.Commands.NodeRequest;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.Apis.Cache;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Adapter.Iso15765.Extensions;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using NodeProperties = Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties.NodeProperties;

namespace Torronix.Apis.ProductCommunication.Adapter.Iso15765.Builders
{
    internal sealed class Iso15765NodeReaderAdapterBuilder : AdapterBuilderBase, INodeReaderAdapterBuilder
    {
        private IEnumerable<NodeId> filters;
        /// <summary>
        /// Until WithProperties replaces it, only Identification is requested.
        /// </summary>
        private NodePropertyMetadata propertyMetadata = new NodePropertyMetadata(NodeProperties.Identification);

        internal Iso15765NodeReaderAdapterBuilder(IApciFactoryRequests apciFactoryRequests)
            :base(apciFactoryRequests)
        {
            // Starts empty, so without WithFilters every node is read and the cache is used.
            this.filters = new List<NodeId>();
        }

        /// <inheritdoc />
        public INodeReaderAdapterBuilder WithFilters(IEnumerable<NodeId> filters)
        {
            // A null sequence throws here. An empty one is accepted, and Build then treats it as
            // "no filters" and supplies the cache.
            this.filters = filters ?? throw new ArgumentNullException(nameof(filters));
            return this;
        }

        /// <inheritdoc />
        public INodeReaderAdapterBuilder WithProperties(NodePropertyMetadata properties)
        {
            // A null metadata object throws here, before anything is assigned.
            properties.ArgumentNullExceptionOnNull(nameof(properties));
               
            this.propertyMetadata = properties;

            //backwards compatibility, if not set a default of All / Indentification is sent
            if (this.propertyMetadata.Properties == NodeProperties.None)
            {
                // Metadata whose properties are None is swapped for a fresh Identification-only
                // object, so the caller's object is not kept at all in that case.
                this.propertyMetadata = new NodePropertyMetadata(NodeProperties.Identification);
            }

            return this;
        }

        public override IAdapter Build()
        {
            try
            {
                Log.Trace("Entering");

                // Stays null whenever at least one filter is set, so filtered reads give the
                // adapter no cache.
                ICache cache = null;

                // No filters applied, provide Cache for use by adapter internals
                if (!this.filters.Any())
                {   
                    cache = Cache;
                }

                // The same filters decide both the request contents and whether the cache is
                // passed, so the two stay consistent.
                INodeRequest request = ApciFactoryRequests.GetNodeRequest(this.propertyMetadata, this.filters);

                // The cast assumes the factory always returns NodeRequestProperties; any other
                // type throws InvalidCastException, which is logged and rethrown.
                ChainOfResponsibility<INodeEx, Node> chainOfResponsibility = ((NodeRequestProperties)request.Properties).ToChainOfResponsibility();

                // Identifier, CorrelationID, Progress and ForcedReadOut are passed through from
                // the base builder unchanged.
                var adapter = new Iso15765NodeReaderAdapter(
                        Log,
                        request,
                        chainOfResponsibility,
                        Subject,
                        Identifier,
                        CorrelationID,
                        cache,
                        Progress,
                        ForcedReadOut);

                Log.Trace("Leaving");
                return adapter;
            }
            catch (Exception exc)
            {
                Log.Error($"Unable to build node reader adapter {exc}");
                throw;
            }
        }
    }
}
