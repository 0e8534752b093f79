using System;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// Represents the type of data to store in a data storage
    /// </summary>
    [Serializable]
    public enum PrimitiveDataType
    {
        /// <summary>
        /// Not defined value.
        /// </summary>
        None,
        /// <summary>
        /// 8-bit unsigned integer. 
        /// </summary>
        uInt8,  
        /// <summary>
        /// 16-bit unsigned integer. 
        /// </summary>
        uInt16, 
        /// <summary>
        /// 32-bit unsigned integer. 
        /// </summary>
        uInt32, 
        /// <summary>
        /// 64-bit unsigned integer. 
        /// </summary>
        uInt64, 
        /// <summary>
        /// 8-bit signed integer. 
        /// </summary>
        sInt8,
        /// <summary>
        /// 16-bit signed integer. 
        /// </summary>
        sInt16,
        /// <summary>
        /// 32-bit signed integer. 
        /// </summary>
        sInt32, 
        /// <summary>
        /// 64-bit signed integer. 
        /// </summary>
        sInt64, 
        /// <summary>
        /// Boolean value as 8-bit flag. 0 = false, non zero = true. 
        /// </summary>
        boolean, 
        /// <summary>
        /// Float value. This is a floating point value that consists of 32 bits. 
        /// </summary>
        float32, 
        /// <summary>
        /// Double value. This is a floating point value that consists of 64 bits. 
        /// </summary>
        float64, 
        /// <summary>
        /// A UTF-8 string. 
        /// </summary>
        utf8, 
        /// <summary>
        /// A UTF-16 string. 
        /// </summary>
        utf16, 
        /// <summary>
        /// ISO 8859-1 string. 
        /// </summary>
        iso8859_1, 
        /// <summary>
        /// DateTime saved as ulong (64 bits, 000000000001-01-01, same as DateTime.MinValue.Ticks) in UTC (DateTime.UtcNow.Ticks).
        /// </summary>
        DateTime,

        /// <summary>
        /// Other names of uInt8.
        /// </summary>
        Unsigned8Bit = uInt8,
        Byte = uInt8,

        /// <summary>
        /// Other names of uInt16.
        /// </summary>
        Unsigned16Bit = uInt16,
        UInt16 = uInt16,
        Short = uInt16,

        /// <summary>
        /// Other names of uInt32.
        /// </summary>
        Unsigned32Bit = uInt32,
        UInt32 = uInt32,
        Int = uInt32,

        /// <summary>
        /// Other names of uInt64.
        /// </summary>
        Unsigned64Bit = uInt64,
        UInt64 = uInt64,
        Long = uInt64,

        /// <summary>
        /// Other names of sInt8.
        /// </summary>
        Signed8Bit = sInt8,
        SByte = sInt8,
        SignedByte = sInt8,

        /// <summary>
        /// Other names of sInt16.
        /// </summary>
        Signed16Bit = sInt16,
        Int16 = sInt16,
        SignedShort = sInt16,

        /// <summary>
        /// Other names of sInt32.
        /// </summary>
        Signed32Bit = sInt32,
        Int32 = sInt32,
        SignedInt = sInt32,

        /// <summary>
        /// Other names of sInt64.
        /// </summary>
        Signed64Bit = sInt64,
        Int64 = sInt64,
        SignedLong = sInt64,

        /// <summary>
        /// Other name of boolean.
        /// </summary>
        Boolean = boolean,

        /// <summary>
        /// Other names of float32.
        /// </summary>
        IEEEFloat32Bit = float32,
        Single = float32,
        Float = float32,

        /// <summary>
        /// Other names of float64; ScalarDouble is the double value of a Tea2 scalar.
        /// </summary>
        IEEEFloat64Bit = float64,
        Double = float64,
        ScalarDouble = float64,

        /// <summary>
        /// Other names of utf8.
        /// </summary>
        Utf8 = utf8,
        String = utf8,

        /// <summary>
        /// Other names of utf16.
        /// </summary>
        Utf16 = utf16,
        UnicodeString = utf16,

        /// <summary>
        /// Other name of iso8859_1.
        /// </summary>
        Iso8859_1 = iso8859_1,

        /// <summary>
        /// A sequence of raw bytes.
        /// </summary>
        ByteArray = DateTime + 1,

        /// <summary>
        /// A Tea2 enumeration value.
        /// </summary>
        VmoEnum = DateTime + 2,
    }
}
