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
            // nodes. Two ids that resolve to null, or to the same node, make ToDictionary throw.
            this.NodeException = ex.FailedNodes.ToDictionary(pair => GetNodeId(pair.Key), pair => pair.Value.GetRootException());
        }
    }
}
