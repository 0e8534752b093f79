/*
 * Builds a J1939 node reader adapter from a node request whose properties default to the Nodes
 * set. WithFilters appends node ids and WithProperties replaces the requested node properties.
 * Build creates the request and maps its properties through the injected AutoMapper instance into
 * a chain of responsibility that turns J1939 nodes into domain nodes. It then passes everything to
 * the adapter, together with the base builder's subject, cache, progress and identifiers.
 * Filtering and caching exclude each other: a filtered build gets no cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Torronix.Apis.Cache;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Adapter.J1939.Config;
using Torronix.Apis.ProductCommunication.Adapter.J1939.Models;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.ApciPlus.Architecture.Commands;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Builders
{
    /// <summary>
    /// Builder for the <see cref="J1939NodeReaderAdapter"/>
    /// </summary>
    /// <seealso cref="INodeReaderAdapterBuilder" />
    internal sealed class J1939NodeReaderAdapterBuilder : AdapterBuilderBase, INodeReaderAdapterBuilder
    {
        /// <summary>
        /// Starts empty and only grows; repeated WithFilters calls append to it, and duplicate ids
        /// are kept.
        /// </summary>
        private readonly List<NodeId> filters = new List<NodeId>(0);
        private readonly IMapper mapper;
        private NodePropertyMetadata propertyMetadata = new NodePropertyMetadata(NodeProperties.Nodes);

        /// <summary>
        /// Initializes a new instance of the <see cref="J1939NodeReaderAdapterBuilder" /> class.
        /// </summary>
        /// <param name="apciFactoryRequest">The APCI factory requests.</param>
        public J1939NodeReaderAdapterBuilder(IApciFactoryRequests apciFactoryRequest) : this(apciFactoryRequest, AutoMapperConfiguration.Mapper)
        { 
        }

        /// <summary>
        /// The mapper must be able to map the request's properties to a chain of responsibility
        /// from IJ1939Node to Node, because Build depends on that mapping.
        /// </summary>
        public J1939NodeReaderAdapterBuilder(IApciFactoryRequests apciFactoryRequest, IMapper mapper) : base(apciFactoryRequest)
        {
            this.mapper = mapper;
        }

        /// <summary>
        /// Builds the instance of <see cref="J1939NodeReaderAdapter" /> class.
        /// </summary>
        /// <returns>
        /// A fully setup <see cref="T:Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter.IAdapter" />
        /// </returns>
        public override IAdapter Build()
        {
            try
            {
                Log.Trace();
                // The request always gets an empty node list; the filters are not put on the
                // request but go to the adapter instead.
                var request = ApciFactoryRequests.GetNodeRequest(propertyMetadata, new List<NodeId>());
                var properties = mapper.Map<ChainOfResponsibility<IJ1939Node, Node>>(request.Properties);

                // Any filter at all switches the cache off. For example, one filter id gives the
                // adapter a null cache, while no filters pass the base builder's Cache.
                var cache = filters.Any() ? null : Cache;

                var adapter = new J1939NodeReaderAdapter(Log, request, properties, Subject, Identifier, CorrelationID, cache, filters, Progress, ForcedReadOut);

                Log.Trace("Leaving");
                return adapter;
            }
            catch (Exception e)
            {
                Log.Error($"Unable to build node reader adapter {e}");
                throw;
            }
        }

        /// <inheritdoc />
        /// <summary>
        /// Withes the filters.
        /// </summary>
        /// <param name="filters">The filters.</param>
        /// <exception cref="T:System.ArgumentNullException"></exception>
        public INodeReaderAdapterBuilder WithFilters(IEnumerable<NodeId> filters)
        {
            if (filters == null) throw new ArgumentNullException(nameof(filters));
            this.filters.AddRange(filters);
            return this;
        }

        public INodeReaderAdapterBuilder WithProperties(NodePropertyMetadata properties)
        {
            properties.ArgumentNullExceptionOnNull(nameof(properties));
            propertyMetadata = properties;
            // None is replaced by Nodes, so the request never carries an empty property set.
            if (propertyMetadata.Properties == NodeProperties.None)
            {
                propertyMetadata = new NodePropertyMetadata(NodeProperties.Nodes);
            }
            return this;
        }
    }
}
