using System.Runtime.InteropServices;

namespace Torronix.ApciPlus.ApciWrapper.ApciDb
{
    /// <summary>
    /// One control-unit parameter as the APCI database delivers it: where it lies (unit, area,
    /// address, checksum address), how its bytes are laid out (size, format, sign, byte order,
    /// axes) and scaled (pre-offset, resolution, offset, inversion), the access levels and the
    /// login passwords of its area. The values arrive scrambled; DescrambledParameterStruct holds
    /// them readable. Sequential with Pack = 4, like the structures in ApciDef, because it is
    /// passed to apci.dll as it is.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public class ParameterStruct
    {
        public string szParameterCode;
        public string szSWPartNumber;

        public byte uchMIDNumber;
        public byte bAreaNumber;
        public int lAddress;
        public int lChecksumAddress;

        public byte bFormat;
        public byte bDataSize;
        public short sXAxisNumberOfData;
        public short sYAxisNumberOfData;

        public byte uchSigned;
        public byte uchByteOrder;
        public byte uchInvert;
        public float fPreOffset;
        public float fResolution;
        public float fOffset;

        public byte bLevel;
        public byte bEditLevel;

        public byte uchPWReadHighByte;
        public byte uchPWReadLowByte;
        public byte uchPWReadWriteHighByte;
        public byte uchPWReadWriteLowByte;
    }
}
