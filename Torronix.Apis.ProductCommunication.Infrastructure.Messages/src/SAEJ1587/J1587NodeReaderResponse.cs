/*
 * Response for a J1587 node read. The node list goes to NodeReaderResponseBase as NodeResults, and
 * unlike the ISO 15765 variant this class is not sealed.
 */
using System.Collections.Generic;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.SAEJ1587
{
	internal class J1587NodeReaderResponse : NodeReaderResponseBase
	{
		public J1587NodeReaderResponse(IReadOnlyList<Node> nodeResults) : base( nodeResults )
		{
		}
	}
}
