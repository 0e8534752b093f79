/*
 * Builds the J1587 node reader adapter from settings gathered through fluent calls. WithFilters
 * and WithProperties store state on the builder, and Build reads it once. The property metadata
 * becomes a node request, and the request's properties become the chain of handlers that turns
 * Tea2 nodes into Node results. The filters, and a cache when no filter is set, are handed to the
 * adapter.
 */
using System;
using System.Linq;
using Torronix.Apis.Cache;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Adapter.J1587.Extensions;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.ApciPlus.Architecture.Commands;
using System.Collections.Generic;
using Torronix.ApciPlus.Tea2;
using NodeProperties = Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties.NodeProperties;

namespace Torronix.Apis.ProductCommunication.Adapter.J1587.Builders
{
    internal sealed class J1578NodeReaderAdapterBuilder:AdapterBuilderBase, INodeReaderAdapterBuilder
    {
        private IEnumerable<NodeId> filters;
        /// <summary>
        /// Defaults to component readout, so Build works without a WithProperties call;
        /// WithProperties also falls back to this value when given None.
        /// </summary>
        private NodePropertyMetadata propertyMetadata = new NodePropertyMetadata(NodeProperties.ComponentReadout);

        internal J1578NodeReaderAdapterBuilder( IApciFactoryRequests apciFactoryRequests )
            : base(apciFactoryRequests)
        {
            this.filters = new List<NodeId>();
        }

        public override IAdapter Build()
        {
            Log.Trace( "Entering");
            ICache cache = null;

            // The cache is passed only for an unfiltered read; with any filter set, the adapter
            // receives null instead.
            if (!this.filters.Any())
            {
                cache = this.Cache;
            }

            try
            {
                // The request is created with an empty node list, and the filters reach the
                // adapter directly below. The cast on the next line requires the request's
                // properties to be NodeRequestProperties; any other type throws, and the catch
                // logs and rethrows the exception.
                INodeRequest nodeRequest = this.ApciFactoryRequests.GetNodeRequest(this.propertyMetadata, new List<NodeId>());
                ChainOfResponsibility<ITea2Node,Node> tea2ChainOfResponsibility = ((NodeRequestProperties)nodeRequest.Properties).ToChainOfResponsibility();
                J1587NodeReaderAdapter vehicleAdapter = new J1587NodeReaderAdapter(this.Log, nodeRequest, tea2ChainOfResponsibility, this.Subject, this.Identifier, this.CorrelationID, cache, this.filters, this.Progress, this.ForcedReadOut);
                Log.Trace( "Leaving");
                return vehicleAdapter;
            }
            catch (Exception exception)
            {
                Log.Error( $"Unable to build node reader adapter {exception}");
                throw;
            }
        }
        public INodeReaderAdapterBuilder WithFilters(IEnumerable<NodeId> filters)
        {
            // Null is rejected, but an empty sequence is accepted and makes Build pass the cache
            // again.
            this.filters = filters ?? throw new ArgumentNullException("filters");
            return this;
        }

        public INodeReaderAdapterBuilder WithProperties( NodePropertyMetadata properties ) {
            properties.ArgumentNullExceptionOnNull( nameof( properties ) );

            this.propertyMetadata = properties;
            if ( this.propertyMetadata.Properties == NodeProperties.None ) {
                this.propertyMetadata = new NodePropertyMetadata( NodeProperties.ComponentReadout );
            }

            return this;
        }
    }
}
