/*
 * Immutable result of downloading software to one node: the node id, the exception the download
 * ended with and whether it was aborted, all fixed by the internal constructor.
 */
using System;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;

namespace Torronix.Apis.ProductCommunication.Adapter.Iso15765.Extensions
{
    /// <summary>
    /// Software download result of one node.
    /// </summary>
    internal class Iso15765SoftwareDownloadNodeResult : ISoftwareDownloadNodeResult
    {
        /// <summary>
        /// Iso15765SoftwareDownloadResults creates one of these per APCI result.
        /// </summary>
        internal Iso15765SoftwareDownloadNodeResult(NodeId nodeId, Exception exception, bool isAborted)
        {
            NodeId = nodeId;
            Exception = exception;
            IsAborted = isAborted;
        }

        public NodeId NodeId { get; }

        public Exception Exception { get; }

        public bool IsAborted { get; }
    }
}
