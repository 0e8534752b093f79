/*
 * Base for per-node status messages: holds the reporting node's id and any error. Both are set
 * only by the internal constructor and are read-only afterwards.
 */
using System;
using Torronix.ApciPlus.Architecture.Commands.Fault;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Tea2Plus.Entities;

namespace Torronix.ApciPlus.Tea2Plus.Commands.Fault
{
    /// <summary>
    /// Abstract class for Status messages from a node
    /// </summary>
    public abstract class NodeStatus : INodeStatus
    {
        private Exception error;
        private Tea2PlusNodeId nodeId;

        internal NodeStatus(Tea2PlusNodeId nodeId, Exception error)
        {
            this.nodeId = nodeId;
            // A null error means none was recorded. The NodeProgress constructor without an error
            // passes exactly that.
            this.error = error;
        }

        /// <summary>
        /// The error which occured while executing the remote method
        /// </summary>
        public Exception Error
        {
            get
            {
                return error;
            }
        }

        /// <summary>
        /// This explicit implementation returns the same Tea2PlusNodeId typed as INodeId, so
        /// interface callers and the public property see one object.
        /// </summary>
        INodeId INodable.NodeId
        {
            get
            {
                return NodeId;
            }
        }

        /// <summary>
        /// The node id which sent the status
        /// </summary>
        public Tea2PlusNodeId NodeId
        {
            get
            {
                return nodeId;
            }
        }
    }
}
