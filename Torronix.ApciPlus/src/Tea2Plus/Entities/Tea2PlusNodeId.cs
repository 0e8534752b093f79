/*
 * Identifies a Tea2Plus node by its physical address. Two ids are equal when their addresses are,
 * so an id built again from the same address finds the same node in a dictionary.
 */
using System;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
    [Serializable]
    public class Tea2PlusNodeId : ITea2PlusNodeId, IEquatable<Tea2PlusNodeId>
    {
        public Tea2PlusNodeId(ushort physicalAddress)
        {
            PhysicalAddress = physicalAddress;
        }

        public ushort PhysicalAddress { get; private set; }

        public ITea2PlusNodeId Clone()
        {
            return new Tea2PlusNodeId(PhysicalAddress);
        }

        INodeId INodeId.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// The address in hexadecimal, e.g. "0x40".
        /// </summary>
        public string ToHexString()
        {
            return string.Format("0x{0:X2}", PhysicalAddress);
        }

        public bool Equals(Tea2PlusNodeId other)
        {
            return other != null && PhysicalAddress == other.PhysicalAddress;
        }

        public override bool Equals(object obj)
        {
            var other = obj as ITea2PlusNodeId;
            return other != null && PhysicalAddress == other.PhysicalAddress;
        }

        public override int GetHashCode()
        {
            return PhysicalAddress.GetHashCode();
        }

        public override string ToString()
        {
            return PhysicalAddress.ToString();
        }
    }
}
