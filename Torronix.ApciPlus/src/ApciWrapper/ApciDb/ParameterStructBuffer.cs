namespace Torronix.ApciPlus.ApciWrapper.ApciDb
{
    /// <summary>
    /// The plain values of a ParameterStruct, for a parameter that the code builds itself (for
    /// example the checksum of an area) rather than reads from the database.
    /// DescrambledParameterStruct takes it as it is; fields left out stay 0 or null.
    /// </summary>
    public struct ParameterStructBuffer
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
