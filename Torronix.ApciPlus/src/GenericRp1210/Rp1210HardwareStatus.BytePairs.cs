/*
 * Defines the pair each status slot holds: two raw bytes and a display name, with value equality
 * that also demands the same runtime type. The vendor variant adds a number that feeds its name,
 * equality and hash.
 */
namespace Torronix.ApciPlus.GenericRp1210
{
    public abstract class BytePair : IBytePair
    {
        public abstract string Name { get; }

        internal BytePair(byte lowByte, byte highByte)
        {
            this.LowByte = lowByte;
            this.HighByte = highByte;
        }

        public byte LowByte { get; internal set; }

        public byte HighByte { get; internal set; }

        public override bool Equals(object other)
        {
            return this.Equals(other as IBytePair);
        }

        public bool Equals(IBytePair other)
        {
            if (other == null)
            {
                return false;
            }
            // Pairs of different link types with the same bytes stay unequal.
            if (this.GetType() != other.GetType())
            {
                return false;
            }
            return this.LowByte == other.LowByte && this.HighByte == other.HighByte;
        }

        public override int GetHashCode()
        {
            // Packs both bytes into 16 bits, e.g. low 0x34 and high 0x12 give 0x1234, so distinct
            // byte pairs hash differently.
            return this.LowByte | (this.HighByte << 8);
        }

        public override string ToString()
        {
            return string.Format("{0}: Low=0x{1:x2} High=0x{2:x2}", this.Name, this.LowByte, this.HighByte);
        }
    }

    public class VendorSpecificBytePair : BytePair
    {
        internal VendorSpecificBytePair(byte lowByte, byte highByte, int vendorNumber)
            : base(lowByte, highByte)
        {
            this.VendorNumber = vendorNumber;
        }

        public override string Name => "Vendor specific #" + this.VendorNumber;

        public int VendorNumber { get; internal set; }

        public override bool Equals(object other)
        {
            return this.Equals(other as VendorSpecificBytePair);
        }

        public bool Equals(VendorSpecificBytePair other)
        {
            // The base check already rejects null and other types, so the number is compared only
            // between vendor pairs.
            if (!base.Equals(other))
            {
                return false;
            }
            return this.VendorNumber == other.VendorNumber;
        }

        public override int GetHashCode()
        {
            // Places the vendor number above the byte bits, e.g. vendor 2 with 0x1234 gives
            // 0x21234.
            return base.GetHashCode() | (this.VendorNumber << 16);
        }
    }
}
