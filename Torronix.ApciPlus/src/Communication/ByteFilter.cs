/*
 * Filters a single byte by mask and pattern: a byte passes when its bits selected by the mask equal
 * the same bits of the pattern. A zero mask lets every byte pass.
 */
namespace Torronix.ApciPlus.Communication
{
    /// <summary>
    /// Mask and pattern filter for one byte, for instance the address extension of ISO 15765.
    /// </summary>
    public class ByteFilter
    {
        public ByteFilter(byte mask, byte pattern)
        {
            this.Mask = mask;
            this.Pattern = pattern;
        }

        public byte Mask { get; set; }

        public byte Pattern { get; set; }

        /// <summary>
        /// Returns true when the byte passes the filter.
        /// </summary>
        public bool Pass(byte value)
        {
            return (value & this.Mask) == (this.Pattern & this.Mask);
        }

        public override string ToString()
        {
            return string.Format("Mask=0x{0:X2} Pattern=0x{1:X2}", this.Mask, this.Pattern);
        }
    }
}
