namespace Torronix.ApciPlus.ApciWrapper.ApciDb
{
    /// <summary>
    /// A ParameterStruct whose values are readable. It starts as a copy of the struct it is built
    /// from; DescrambleParameterStruct turns the copied (scrambled) values into plain ones. Before
    /// it reaches native code, ToParameterStructOnly gives back the base type.
    /// </summary>
    public class DescrambledParameterStruct : ParameterStruct
    {
        /// <summary>
        /// Copies every field of parameterStruct, so later changes to either side stay apart.
        /// </summary>
        public DescrambledParameterStruct(ParameterStruct parameterStruct)
        {
            Copy(parameterStruct, this);
        }

        /// <summary>
        /// Takes plain values as they are; nothing is descrambled.
        /// </summary>
        public DescrambledParameterStruct(ParameterStructBuffer buffer)
        {
            szParameterCode = buffer.szParameterCode;
            szSWPartNumber = buffer.szSWPartNumber;
            uchMIDNumber = buffer.uchMIDNumber;
            bAreaNumber = buffer.bAreaNumber;
            lAddress = buffer.lAddress;
            lChecksumAddress = buffer.lChecksumAddress;
            bFormat = buffer.bFormat;
            bDataSize = buffer.bDataSize;
            sXAxisNumberOfData = buffer.sXAxisNumberOfData;
            sYAxisNumberOfData = buffer.sYAxisNumberOfData;
            uchSigned = buffer.uchSigned;
            uchByteOrder = buffer.uchByteOrder;
            uchInvert = buffer.uchInvert;
            fPreOffset = buffer.fPreOffset;
            fResolution = buffer.fResolution;
            fOffset = buffer.fOffset;
            bLevel = buffer.bLevel;
            bEditLevel = buffer.bEditLevel;
            uchPWReadHighByte = buffer.uchPWReadHighByte;
            uchPWReadLowByte = buffer.uchPWReadLowByte;
            uchPWReadWriteHighByte = buffer.uchPWReadWriteHighByte;
            uchPWReadWriteLowByte = buffer.uchPWReadWriteLowByte;
        }

        /// <summary>
        /// A new object of the base type with the same field values.
        /// </summary>
        public ParameterStruct ToParameterStructOnly()
        {
            var parameterStruct = new ParameterStruct();
            Copy(this, parameterStruct);
            return parameterStruct;
        }

        /// <summary>
        /// Descrambles the values with the descrambler of apci.dll and the password set through
        /// Apci.ApciPassword. Returns false when the driver refuses. With updateStruct false the
        /// struct keeps its values and only the outcome is reported.
        /// </summary>
        public static bool DescrambleParameterStruct(DescrambledParameterStruct parameterStruct, bool updateStruct)
        {
            ParameterStruct work = parameterStruct.ToParameterStructOnly();
            if (Apci.Dll.DescrambleParameterStruct(work, Apci.apciPW) != (byte)ApciDef.ReturnCode.RET_OK)
            {
                return false;
            }

            if (updateStruct)
            {
                Copy(work, parameterStruct);
            }

            return true;
        }

        private static void Copy(ParameterStruct from, ParameterStruct to)
        {
            to.szParameterCode = from.szParameterCode;
            to.szSWPartNumber = from.szSWPartNumber;
            to.uchMIDNumber = from.uchMIDNumber;
            to.bAreaNumber = from.bAreaNumber;
            to.lAddress = from.lAddress;
            to.lChecksumAddress = from.lChecksumAddress;
            to.bFormat = from.bFormat;
            to.bDataSize = from.bDataSize;
            to.sXAxisNumberOfData = from.sXAxisNumberOfData;
            to.sYAxisNumberOfData = from.sYAxisNumberOfData;
            to.uchSigned = from.uchSigned;
            to.uchByteOrder = from.uchByteOrder;
            to.uchInvert = from.uchInvert;
            to.fPreOffset = from.fPreOffset;
            to.fResolution = from.fResolution;
            to.fOffset = from.fOffset;
            to.bLevel = from.bLevel;
            to.bEditLevel = from.bEditLevel;
            to.uchPWReadHighByte = from.uchPWReadHighByte;
            to.uchPWReadLowByte = from.uchPWReadLowByte;
            to.uchPWReadWriteHighByte = from.uchPWReadWriteHighByte;
            to.uchPWReadWriteLowByte = from.uchPWReadWriteLowByte;
        }
    }
}
