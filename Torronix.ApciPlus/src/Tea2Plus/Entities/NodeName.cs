/*
 * The name of a Tea2Plus node: family, type and position. Its text form is "family.type.position",
 * which Equals(string) also accepts.
 */
using System;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
    [Serializable]
    public class NodeName : INodeName
    {
        public NodeName(ushort nodeFamily, ushort nodeType, ushort nodePosition)
        {
            NodeFamily = nodeFamily;
            NodeType = nodeType;
            NodePosition = nodePosition;
        }

        /// <summary>
        /// Reads the node name (system name or engine type, data identifier F197) from index on:
        /// family, type and position, two bytes each, most significant first; moves index past it.
        /// </summary>
        internal NodeName(byte[] data, ref int index)
            : this((ushort)((data[index] << 8) | data[index + 1]),
                   (ushort)((data[index + 2] << 8) | data[index + 3]),
                   (ushort)((data[index + 4] << 8) | data[index + 5]))
        {
            index += 6;
        }

        public ushort NodeFamily { get; private set; }

        public ushort NodeType { get; private set; }

        public ushort NodePosition { get; private set; }

        public bool Equals(INodeName other)
        {
            return other != null &&
                   NodeFamily == other.NodeFamily &&
                   NodeType == other.NodeType &&
                   NodePosition == other.NodePosition;
        }

        public bool Equals(string nodeName)
        {
            return string.Equals(ToString(), nodeName);
        }

        public INodeName Clone()
        {
            return new NodeName(NodeFamily, NodeType, NodePosition);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as INodeName);
        }

        public override int GetHashCode()
        {
            return (NodeFamily << 16) ^ (NodeType << 8) ^ NodePosition;
        }

        public override string ToString()
        {
            return string.Format("{0}.{1}.{2}", NodeFamily, NodeType, NodePosition);
        }
    }
}
