using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common.Parameters;
using Torronix.Apis.ServicesGateway.Extensions;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions
{
    public class ParameterPartialFailException : ParameterFailedException
    {
        public Dictionary<NodeId, Exception> NodeException { get; set; }

        public ParameterPartialFailException(string message)
            : base(message)
        {
        }

        public ParameterPartialFailException(string message, ApciPlus.Error.ParameterPartialFailException ex, List<Node> sourceNodes = null)
            : base(message, ex, sourceNodes, ex.OkNodes)
        {
            // Failed node ids are resolved here, after the base constructor has stored the source
            // nodes. Ids that resolve to null are skipped, and only the first id resolving to a node is kept.
            this.NodeException = new Dictionary<NodeId, Exception>();
            foreach (var pair in ex.FailedNodes)
            {
                if (GetNodeId(pair.Key) is NodeId nodeId && !this.NodeException.ContainsKey(nodeId))
                {
                    this.NodeException.Add(nodeId, pair.Value.GetRootException());
                }
            }
        }
    }
}
