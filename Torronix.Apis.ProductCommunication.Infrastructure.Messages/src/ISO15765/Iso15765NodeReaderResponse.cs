/*
 * Response for an ISO 15765 node read. It forwards the node list to NodeReaderResponseBase, which
 * exposes it as NodeResults, and adds nothing else.
 */
using System.Collections.Generic;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.ISO15765
{
	internal sealed class Iso15765NodeReaderResponse : NodeReaderResponseBase
	{
		public Iso15765NodeReaderResponse(IReadOnlyList<Node> nodeResults) : base( nodeResults )
		{
		}

	}
}
