using System;
using System.Collections.Generic;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
    /// <summary>
    /// Response of a parameter read operation related to a specific node.
    /// </summary>
    public class ParameterReaderNodeResponseBase : ParameterReaderResponseBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterReaderNodeResponseBase"/> class.
        /// </summary>
        /// <param name="node">The node that was read.</param>
        /// <param name="result">Result of reading parameters.</param>
        public ParameterReaderNodeResponseBase(Node node, IReadOnlyList<Parameter> result) : base(result)
        {
            // The node may be null, and ToString then leaves out the node part.
            Node = node;
            // This hides the Errors property of the base class, and starts with the base list so code
            // typed as the base reads the same errors.
            Errors = base.Errors;
        }

        /// <summary>
        /// Exceptions that occured while reading parameters.
        /// </summary>
        public new List<Exception> Errors { get; set; }

        /// <summary>
        /// Gets the node that was read.
        /// </summary>
        public Node Node { get; }

        /// <summary>
        /// Returns a text with the node identifier and the errors.
        /// </summary>
        public override string ToString()
        {
            // Example: node 5 with no errors gives "Node: 5 ", and a null node with no errors
            // gives an empty string.
            string nodeText = Node == null ? null : $"Node: {Node.NodeId} ";
            string errorText = Errors.Count > 0 ? "Errors: " + string.Join(", ", Errors) : string.Empty;
            return nodeText + errorText;
        }
    }
}
