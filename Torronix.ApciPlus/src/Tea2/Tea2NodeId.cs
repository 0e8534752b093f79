/*
 * Identifies a Tea2 (J1587) node by its MID. Two ids are equal when their MIDs are.
 */
using System;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Tea2
{
    [Serializable]
    public class Tea2NodeId : ITea2NodeId
    {
        public Tea2NodeId(byte mid)
        {
            Mid = mid;
        }

        public byte Mid { get; private set; }

        /// <summary>
        /// A new id with the same MID, so it equals this one; the explicit INodeId version below
        /// returns the same kind of copy.
        /// </summary>
        public ITea2NodeId Clone()
        {
            return new Tea2NodeId(Mid);
        }

        INodeId INodeId.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Accepts any ITea2NodeId, not only this class, and compares just the MID; hashing the MID
        /// keeps equal ids on equal hash codes.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as ITea2NodeId;
            return other != null && Mid == other.Mid;
        }

        public override int GetHashCode()
        {
            return Mid.GetHashCode();
        }

        public override string ToString()
        {
            return Mid.ToString();
        }
    }
}
