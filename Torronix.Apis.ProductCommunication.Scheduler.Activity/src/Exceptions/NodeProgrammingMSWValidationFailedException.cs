using System;
using System.Collections.Generic;
using System.Linq;

using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Exceptions
{
    /// <summary>
    /// An exception to be thrown when the *msw does not validate.
    /// </summary>
    public class NodeProgrammingMSWValidationFailedException : TransientException
    {
        /// <summary>
        /// This initial dictionary is always replaced by the constructor, which can store null.
        /// </summary>
        private readonly Dictionary<Node, string> failedNodes = new Dictionary<Node, string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="NodeProgrammingMSWValidationFailedException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="failedNodes">A dictionary with K: the nodeId and V: exception message.</param>
        public NodeProgrammingMSWValidationFailedException(string message, Dictionary<Node, string> failedNodes) : base(message)
        {
            // The caller's dictionary is stored by reference; later changes to it show up in
            // ToString.
            this.failedNodes = failedNodes;
        }

        /// <summary>
        /// Returns a <see cref="string"/> that represents the current <see cref="NodeProgrammingMSWValidationFailedException"/>.
        /// </summary>
        /// <returns>A <see cref="string"/> that represents the current <see cref="NodeProgrammingMSWValidationFailedException"/>.</returns>
        public override string ToString()
        {
            // Lists only node ids, joined with commas; the per-node messages in the values are not
            // included. A null dictionary makes this throw.
            return $"Failed for nodes: {String.Join(", ", failedNodes.Select(x => x.Key.NodeId))} with message: {Message}";
        }
    }
}
