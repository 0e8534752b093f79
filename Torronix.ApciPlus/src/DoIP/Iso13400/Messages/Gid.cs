/*
 * Group identification (GID) of the DoIP entities of one vehicle: six bytes.
 */
using System.Linq;

namespace Torronix.ApciPlus.DoIP.Iso13400.Messages
{
    internal class Gid
    {
        private readonly byte[] bytes;

        public Gid(byte[] bytes)
        {
            // This copy and the one in GetAddressBytes keep the stored bytes out of callers'
            // reach, so Equals and the hash stay stable.
            this.bytes = (byte[])bytes.Clone();
        }

        public byte[] GetAddressBytes()
        {
            return (byte[])this.bytes.Clone();
        }

        public override bool Equals(object obj)
        {
            var other = obj as Gid;
            // Equality follows the bytes in order, not the array reference.
            return other != null && this.bytes.SequenceEqual(other.bytes);
        }

        public override int GetHashCode()
        {
            // Example: bytes 00 05 give (0*31+0)*31+5 = 5.
            return this.bytes.Aggregate(0, (hash, b) => (hash * 31) + b);
        }

        public override string ToString()
        {
            // Each byte prints as two uppercase hex digits joined by colons, for example 01:0A:FF.
            return string.Join(":", this.bytes.Select(b => b.ToString("X2")));
        }
    }
}
