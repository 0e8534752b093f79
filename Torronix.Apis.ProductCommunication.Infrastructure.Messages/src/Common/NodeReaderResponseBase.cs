using System.Collections.Generic;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
    /// <summary>
    /// Base response of node read operation.
    /// </summary>
    internal abstract class NodeReaderResponseBase : ResponseBase
	{
        /// <summary>
        /// Nodes read from target.
        /// </summary>
		public IReadOnlyList<Node> NodeResults { get; }

        /// <summary>
        /// Base response of node read operation.
		/// </summary>
		/// <param name="result">Result of reading nodes.</param>
		protected NodeReaderResponseBase(IReadOnlyList<Node> result)
		{
			// Stored by reference; the property is read-only, but the list it points to can still
			// be shared.
			NodeResults = result;
		}
	}
}
