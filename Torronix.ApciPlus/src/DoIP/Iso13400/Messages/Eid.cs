/*
 * Entity identification (EID) of a DoIP entity: six bytes, usually the MAC address of the entity.
 */
using System.Linq;

namespace Torronix.ApciPlus.DoIP.Iso13400.Messages
{
    internal class Eid
    {
        private readonly byte[] bytes;

        public Eid(byte[] bytes)
        {
            // Copying means later changes to the caller's array cannot alter this identifier or
            // its hash.
            this.bytes = (byte[])bytes.Clone();
        }

        public byte[] GetBytes()
        {
            return (byte[])this.bytes.Clone();
        }

        public override bool Equals(object obj)
        {
            var other = obj as Eid;
            // Compares contents, so separate arrays holding the same bytes count as equal.
            return other != null && this.bytes.SequenceEqual(other.bytes);
        }

        public override int GetHashCode()
        {
            // Example: bytes 01 02 give (0*31+1)*31+2 = 33, and equal contents always give equal
            // hashes, as Equals needs.
            return this.bytes.Aggregate(0, (hash, b) => (hash * 31) + b);
        }

        public override string ToString()
        {
            return string.Join(":", this.bytes.Select(b => b.ToString("X2")));
        }
    }
}
