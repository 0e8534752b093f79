using System.Runtime.InteropServices;

namespace Torronix.ApciPlus.ApciWrapper.ApciDb
{
    /// <summary>
    /// A J1587 PID as the APCI database describes it: its number, its format (0 and 2 numeric, 1
    /// text) and how a numeric value is scaled (sign, pre-offset, resolution, offset, inversion).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class PIDStruct
    {
        public short sPIDNumber;
        public byte bFormat;

        public byte uchSigned;
        public byte uchInvert;
        public float fPreOffset;
        public float fResolution;
        public float fOffset;
    }
}
