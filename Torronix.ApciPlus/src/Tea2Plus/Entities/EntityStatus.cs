/*
 * Copies a DoIP entity status response into a plain object that holds the number of open TCP
 * sockets, the maximum number of concurrent sockets, the maximum data size and the node type.
 */
using Torronix.ApciPlus.DoIP.Iso13400.Messages;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
    internal class EntityStatus
    {
        public EntityStatus(IDoipEntityStatusResponse entityStatusResponse)
        {
            CurrentlyOpenTcpSockets = entityStatusResponse.CurrentlyOpenTcpSockets;
            MaxConcurrentTcpSockets = entityStatusResponse.MaxConcurrentTcpSockets;
            MaxDataSize = entityStatusResponse.MaxDataSize;
            NodeType = entityStatusResponse.NodeType;
        }

        public NodeType NodeType { get; internal set; }

        /// <summary>
        /// Nullable, and null whenever the response it was copied from gave null.
        /// </summary>
        public uint? MaxDataSize { get; internal set; }

        public byte MaxConcurrentTcpSockets { get; internal set; }

        public byte CurrentlyOpenTcpSockets { get; internal set; }
    }
}
