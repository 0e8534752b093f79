/*
 * Reports that nodes gave different values for one parameter. NodeParameters holds each node's
 * readout, so the caller can show or write every value.
 */
namespace Torronix.ApciPlus.Error {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Torronix.ApciPlus.Architecture.Entities;

    /// <summary>
    /// Exception thrown when the same parameter has different values on different nodes
    /// </summary>
    public class ParameterValueConflictException : Exception {
        internal ParameterValueConflictException(Dictionary<INodeId, IParameter> nodeParameters)
            : base(CreateMessage(nodeParameters)) {
            NodeParameters = nodeParameters;
        }

        private static string CreateMessage(Dictionary<INodeId, IParameter> nodeParameters) {
            return string.Format("Parameter values differ between nodes {0}.", string.Join(", ", nodeParameters.Keys.Select(node => node.ToString())));
        }

        /// <summary>
        /// The parameter as read from each node
        /// </summary>
        public IDictionary<INodeId, IParameter> NodeParameters {
            get;
            private set;
        }
    }
}
