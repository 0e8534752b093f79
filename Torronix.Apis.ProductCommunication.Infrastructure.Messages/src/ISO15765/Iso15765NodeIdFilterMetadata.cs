/*
 * Specializes the generic NodeFilterMetadata base for a read-only list of NodeId values. The
 * constructor passes the list straight to the base and adds no members of its own.
 */
using System.Collections.Generic;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Filters;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.ISO15765
{
	///<summary>
	///NodeId filter for ISO15765 nodes.
	///</summary>
	internal sealed class Iso15765NodeIdFilterMetadata : NodeFilterMetadata<IReadOnlyList<NodeId>>
	{
		public Iso15765NodeIdFilterMetadata(IReadOnlyList<NodeId> filter) : base(filter)
		{
		}
	}
}
