using System.Runtime.InteropServices;

namespace Torronix.ApciPlus.ApciWrapper.ApciDb
{
    /// <summary>
    /// A proprietary PID as the APCI database describes it: its number (page and number within
    /// the page), its format (0 and 2 numeric, 1 text) and how a numeric value is scaled (sign,
    /// pre-offset, resolution, offset, inversion).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class PPIDStruct
    {
        public short sPPIDNumber;
        public byte bFormat;

        public byte uchSigned;
        public byte uchInvert;
        public float fPreOffset;
        public float fResolution;
        public float fOffset;
    }
}
