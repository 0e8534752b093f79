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
    }
}
