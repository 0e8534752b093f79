using System;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// Kind of primitive record. It matches the IsEnum, IsScalar, IsString, IsBool and IsDateTime
    /// flags of IPrimitiveRecord.
    /// </summary>
    [Serializable]
    public enum PrimitiveRecordType
    {
        /// <summary>
        /// Primitive value for EnumRecord.
        /// </summary>
        Enum,

        /// <summary>
        /// Primitive value for ScalarRecord.
        /// </summary>
        Scalar,

        /// <summary>
        /// Primitive value for StringRecord.
        /// </summary>
        String,

        /// <summary>
        /// Primitive value for BoolRecord.
        /// </summary>

        Boolean,

        /// <summary>
        /// Primitive value for DateTimeRecord.
        /// </summary>
        DateTime,

        /// <summary>
        /// Other name of Enum.
        /// </summary>
        EnumRecord = Enum,
    }
}
