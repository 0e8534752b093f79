using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
    /// <summary>
    /// Represent anything that have a NodeId, e.g. a configured node or a result entity with some information
    /// </summary>
    public interface INodable
    {
        /// <summary>
        /// Identifier of the current node
        /// </summary>
        NodeId NodeId { get; }
    }
}
