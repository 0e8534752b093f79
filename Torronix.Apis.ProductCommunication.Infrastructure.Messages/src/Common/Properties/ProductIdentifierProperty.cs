/*
 * Wraps one NodePropertyMetadata, whose NodeProperties select what is fetched when reading nodes.
 * The reference is stored as passed and cannot be replaced after construction.
 */
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties
{
	/// <summary>
	/// Property metadata for ProductIdentifier property
	/// </summary>
	internal sealed class ProductIdentifierProperty
	{
		public ProductIdentifierProperty(NodePropertyMetadata nodePropertyMetadata)
		{
			NodePropertyMetadata = nodePropertyMetadata;
		}

		public NodePropertyMetadata NodePropertyMetadata { get; }
	}
}
