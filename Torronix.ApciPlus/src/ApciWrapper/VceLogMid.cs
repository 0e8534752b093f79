using System;

namespace Torronix.ApciPlus.ApciWrapper
{
    /// <summary>
    /// The logging MID that should be used when storing messages in the VCE.
    /// </summary>
    public class VceLogMid : IVceLogMid
    {
        internal VceLogMid()
        {
        }

        internal VceLogMid(ApciDef.VceMidStruct resultVceMidStruct)
        {
            Mid = resultVceMidStruct.uchMID;
            VersionHigh = resultVceMidStruct.uchVersionHigh;
            VersionLow = resultVceMidStruct.uchVersionLow;
            Type = resultVceMidStruct.uchType;
            NumberOfLogX = resultVceMidStruct.ulNumberOfLog_X;
            ReadingNumber = resultVceMidStruct.uchReadingNumber;

        }
        /// <summary>
        /// The MID number.
        /// </summary>
        public byte Mid { get; set; }

        /// <summary>
        /// Release version, high
        /// </summary>
        public byte VersionHigh { get; set; }

        /// <summary>
        /// Release version, low
        /// </summary>
        public byte VersionLow { get; set; }

        /// <summary>
        /// 0 (or 0xFF) -> Normal log storage (diagnostic_FIFO or emission log)
        ///            1 -> Dynamic ID.
        /// </summary>
        public byte Type { get; set; }

        /// <summary>
        /// Number of bytes reserved for storage of log data for this MID (in bytes).
        /// </summary>
        public uint NumberOfLogX { get; set; }

        /// <summary>
        /// Reserved for future use.
        /// </summary>
        public byte ReadingNumber { get; set; }

        public VceLogMid(IVceLogMid node)
        {
            Mid = node.Mid;
            VersionHigh = node.VersionHigh;
            VersionLow = node.VersionLow;
            Type = node.Type;
            NumberOfLogX = node.NumberOfLogX;
            ReadingNumber = node.ReadingNumber;
        }

        /// <summary>
        /// All six fields take part, matching the fields used in GetHashCode, so equal objects give
        /// equal hash codes.
        /// </summary>
        public bool Equals(IVceLogMid other)
        {
            if ((object)other == null) return false;
            if ((object)this == (object)other) return true;

            return other.Mid == Mid && other.VersionHigh == VersionHigh && other.VersionLow == VersionLow &&
                   other.Type == Type && other.NumberOfLogX == NumberOfLogX && other.ReadingNumber == ReadingNumber;
        }

        public override bool Equals(object obj)
        {
            if ((object)obj == null) return false;
            if ((object)this == obj) return true;
            // Only an exact VceLogMid counts as equal here; subclasses and other IVceLogMid
            // implementations return false even when all their fields match.
            if (obj.GetType() != typeof(VceLogMid)) return false;
            return Equals((IVceLogMid)(VceLogMid)obj);
        }

        public override int GetHashCode()
        {
            // Mixes each field into the hash with the multiplier 397. The operator order in the
            // NumberOfLogX step is different, but the result is still fixed by the field values.
            return ((((((((Mid.GetHashCode() * 397) ^ VersionHigh.GetHashCode()) * 397) ^ VersionLow.GetHashCode()) * 397) ^
                    Type.GetHashCode()) * 397 ^ NumberOfLogX.GetHashCode()) * 397) ^ ReadingNumber.GetHashCode();
        }
    }
}
