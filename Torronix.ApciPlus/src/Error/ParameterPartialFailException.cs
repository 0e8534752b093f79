/*
 * Reports a parameter that was read from some nodes and failed on others. OkNodes holds the
 * parameter as read from each node that answered, FailedNodes the error of each node that did not.
 */
namespace Torronix.ApciPlus.Error {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Torronix.ApciPlus.Architecture.Entities;

    /// <summary>
    /// Exception thrown when a parameter could be read from only some of its nodes
    /// </summary>
    public class ParameterPartialFailException : Exception {
        internal ParameterPartialFailException(IDictionary<INodeId, IParameter> okNodes, IDictionary<INodeId, Exception> failedNodes)
            : base(CreateMessage(failedNodes)) {
            OkNodes = okNodes;
            FailedNodes = failedNodes;
        }

        private static string CreateMessage(IDictionary<INodeId, Exception> failedNodes) {
            return string.Format("Parameter could not be read from nodes {0}.", string.Join(", ", failedNodes.Keys.Select(node => node.ToString())));
        }

        public IDictionary<INodeId, IParameter> OkNodes {
            get;
            private set;
        }

        public IDictionary<INodeId, Exception> FailedNodes {
            get;
            private set;
        }
    }
}
