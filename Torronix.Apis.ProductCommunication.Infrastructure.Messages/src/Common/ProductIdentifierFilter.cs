/*
 * Wraps one Protocols value fixed at construction. The property has no setter, so it cannot change
 * afterwards.
 */
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
	internal sealed class ProductIdentifierFilter
	{
		public ProductIdentifierFilter(Protocols protocol)
		{
			Protocol = protocol;
		}

		public Protocols Protocol { get; }
	}
}
