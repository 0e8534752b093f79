/*
 * Session target for a single node: requests are addressed physically to the node's physical
 * address, and the node id is kept alongside.
 */
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2Plus.Sessions
{
    internal class NodeSessionTarget : SessionTarget
    {
        internal readonly ITea2PlusNodeId nodeId;

        public NodeSessionTarget(IConnection connection, ITea2PlusNodeId nodeId)
            : base(connection, TAType.Physical, nodeId.PhysicalAddress)
        {
            this.nodeId = nodeId;
        }
    }
}
