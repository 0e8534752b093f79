/*
 * Builder of the adapter that reads the nodes of the vehicle.
 */
using System.Collections.Generic;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter
{
    internal interface INodeReaderAdapterBuilder : IAdapterBuilderBase
    {
        /// <summary>
        /// Limits the reading to the given nodes.
        /// </summary>
        INodeReaderAdapterBuilder WithFilters(IEnumerable<NodeId> filters);

        /// <summary>
        /// Sets what is read of each node.
        /// </summary>
        INodeReaderAdapterBuilder WithProperties(NodePropertyMetadata properties);
    }
}
