namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Models
{
    public class J1939Dtc : IJ1939Dtc
    {
        /// <summary>
        /// Decode DTC bytes according SAE J1939-73 standard
        /// </summary>
        /// <param name="pgnData">DTC bytes</param>
        public J1939Dtc(byte[] pgnData)
        {
            // pgnData must hold at least 4 bytes, or indexing throws. The SPN is 19 bits: byte 0
            // is the low part, byte 1 the middle, and the top 3 bits of byte 2 the high part. For
            // bytes 64 00 E3 05 (hex) this gives 100 + (7 << 16) = 458852.
            this.Spn = pgnData[0] + (pgnData[1] << 8) + ((pgnData[2] >> 5) << 16);
            // The low 5 bits of byte 2 are the FMI, so E3 (hex) gives 3.
            this.Fmi = (byte)(pgnData[2] & 0x1F);
            // Bit 7 of byte 3 is the conversion method, and the low 7 bits are the occurrence
            // count, so 05 gives method 0 and count 5.
            this.ConvertMethod = (byte)(pgnData[3] >> 7);
            this.Counter = (byte)(pgnData[3] & 0x7F);
        }

        /// <summary>
        /// Create new j1939 DTC
        /// </summary>
        /// <param name="spn">SPN in byte</param>
        /// <param name="fmi">FMI in byte</param>
        /// <param name="spnCm">SPN conversion method in byte</param>
        /// <param name="occCounter">DTC occurrence counter in byte</param>
        public J1939Dtc(int spn, byte fmi, byte spnCm, byte occCounter)
        {
            this.Spn = spn;
            this.Fmi = fmi;
            this.ConvertMethod = spnCm;
            this.Counter = occCounter;
        }

        public int Spn { get; }

        public byte Fmi { get; }

        public byte Counter { get; }

        public byte ConvertMethod { get; }
    }
}
