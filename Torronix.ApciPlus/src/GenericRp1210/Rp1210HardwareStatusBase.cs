/*
 * Splits a raw status byte array into consecutive two-byte pairs, wraps each in a typed object,
 * and stores them in one array in input order. The constructor fills that array through the typed
 * properties, so each property's fixed slot index is what ties a byte offset to its link type.
 * Enumeration, equality, hashing and text output all walk that same array. Two statuses are
 * therefore equal only when they have the same runtime type and equal pairs in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Torronix.ApciPlus.Checking;
using Torronix.ApciPlus.Logging;

namespace Torronix.ApciPlus.GenericRp1210
{
    public abstract class Rp1210HardwareStatusBase : IEnumerable<BytePair>
    {
        static readonly DoubleLog log = new DoubleLog(typeof(Rp1210HardwareStatusBase));

        private readonly int numberOfBytePairs;

        private readonly BytePair[] bytePairs;

        internal Rp1210HardwareStatusBase(byte[] data)
        {
            Check.NotNull.Require(log, data, nameof(data));
            Check.InRange.Require(log, data.Length >= 18, nameof(data.Length), data.Length, "Array must have length >= {0}.", 18);
            // Each whole pair of input bytes gets one slot, and an odd trailing byte is dropped,
            // so 19 bytes give 9 slots. Slots 0 to 8 are always filled and 9 to 11 only from 24
            // bytes on; any other slot stays null.
            this.numberOfBytePairs = data.Length / 2;
            this.bytePairs = new BytePair[this.numberOfBytePairs];
            // The fixed pairs read bytes 0 to 17, which the length check above guarantees.
            this.HardwareDevice = new HardwareDevice(data[0], data[1]);
            this.SaeJ1939Link = new SaeJ1939Link(data[2], data[3]);
            this.SaeJ1708Link = new SaeJ1708Link(data[4], data[5]);
            this.IsoCanLink = new IsoCanLink(data[6], data[7]);
            this.SaeJ1850Link = new SaeJ1850Link(data[8], data[9]);
            // The third argument only numbers the vendor pair for its name, equality and hash; it
            // is not read from the data.
            this.Vendor1 = new VendorSpecificBytePair(data[10], data[11], 1);
            this.Vendor2 = new VendorSpecificBytePair(data[12], data[13], 2);
            this.Vendor3 = new VendorSpecificBytePair(data[14], data[15], 3);
            this.Iso15765Link = new Iso15765Link(data[16], data[17]);
            // These three links need bytes 18 to 23; 24 bytes give 12 slots, just enough for
            // indexes 9 to 11.
            if (data.Length >= 24)
            {
                this.Iso9141Link = new Iso9141Link(data[18], data[19]);
                this.Kwp2000Link = new Kwp2000Link(data[20], data[21]);
                this.GmAldlLink = new GmAldlLink(data[22], data[23]);
            }
        }

        public BytePair this[int index] => this.bytePairs[index];

        public int Count => this.bytePairs.Length;

        public HardwareDevice HardwareDevice
        {
            // Each getter casts its fixed slot, and an unfilled slot gives null; these slot
            // numbers must match the byte offsets the constructor uses.
            get { return (HardwareDevice)this.bytePairs[0]; }
            internal set { this.bytePairs[0] = value; }
        }

        public SaeJ1939Link SaeJ1939Link
        {
            get { return (SaeJ1939Link)this.bytePairs[1]; }
            internal set { this.bytePairs[1] = value; }
        }

        public SaeJ1708Link SaeJ1708Link
        {
            get { return (SaeJ1708Link)this.bytePairs[2]; }
            internal set { this.bytePairs[2] = value; }
        }

        public IsoCanLink IsoCanLink
        {
            get { return (IsoCanLink)this.bytePairs[3]; }
            internal set { this.bytePairs[3] = value; }
        }

        public SaeJ1850Link SaeJ1850Link
        {
            get { return (SaeJ1850Link)this.bytePairs[4]; }
            internal set { this.bytePairs[4] = value; }
        }

        public Iso15765Link Iso15765Link
        {
            get { return (Iso15765Link)this.bytePairs[8]; }
            internal set { this.bytePairs[8] = value; }
        }

        public VendorSpecificBytePair Vendor1
        {
            get { return (VendorSpecificBytePair)this.bytePairs[5]; }
            internal set { this.bytePairs[5] = value; }
        }

        public VendorSpecificBytePair Vendor2
        {
            get { return (VendorSpecificBytePair)this.bytePairs[6]; }
            internal set { this.bytePairs[6] = value; }
        }

        public VendorSpecificBytePair Vendor3
        {
            get { return (VendorSpecificBytePair)this.bytePairs[7]; }
            internal set { this.bytePairs[7] = value; }
        }

        public GmAldlLink GmAldlLink
        {
            get { return (GmAldlLink)this.bytePairs[11]; }
            // These three setters are public, unlike the internal ones above, so any caller can
            // replace slots 9 to 11.
            set { this.bytePairs[11] = value; }
        }

        public Kwp2000Link Kwp2000Link
        {
            get { return (Kwp2000Link)this.bytePairs[10]; }
            set { this.bytePairs[10] = value; }
        }

        public Iso9141Link Iso9141Link
        {
            get { return (Iso9141Link)this.bytePairs[9]; }
            set { this.bytePairs[9] = value; }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public IEnumerator<BytePair> GetEnumerator()
        {
            // Enumerates a list copy, so a setter called during a loop does not change what that
            // loop yields.
            return ((IEnumerable<BytePair>)this.bytePairs.ToList()).GetEnumerator();
        }

        public override bool Equals(object other)
        {
            return this.Equals(other as Rp1210HardwareStatusBase);
        }

        public bool Equals(Rp1210HardwareStatusBase other)
        {
            if (other == null)
            {
                return false;
            }
            if (this.GetType() != other.GetType())
            {
                return false;
            }
            // SequenceEqual compares pair by pair with each pair's own Equals, so both order and
            // count matter.
            return this.SequenceEqual(other);
        }

        public override int GetHashCode()
        {
            // XOR keeps equal statuses at equal hashes but ignores order, and identical pairs
            // cancel: two pairs hashing 0x0201 give 0.
            return this.Aggregate<BytePair, int>(0, (acc, pair) => acc ^ (pair?.GetHashCode() ?? 0));
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("Hardware status: ");
            // The flag keeps the separator off the front, so pairs print as [..], [..] in array
            // order.
            bool first = true;
            foreach (BytePair pair in this)
            {
                if (!first)
                {
                    builder.Append(", ");
                }
                else
                {
                    first = false;
                }
                builder.Append(string.Format("[{0}]", pair));
            }

            return builder.ToString();
        }
    }
}
