namespace Torronix.ApciPlus.ApciWrapper
{
    /// <summary>
    /// A class representing VCE LOG data
    /// </summary>
    public class VceLogData : IVceLogData
    {
        /// <summary>
        /// The MID
        /// </summary>
        public byte Mid { get; set; }

        /// <summary>
        /// The log id
        /// </summary>
        public int LogId { get; set; }

        /// <summary>
        /// The type
        /// </summary>
        public byte Type { get; set; }
        
        /// <summary>
        /// The number of valid bytes in the buffer <see cref="LogData"/>.
        /// </summary>
        public uint NumberOfData { get; set; }

        /// <summary>
        /// The raw log data to be sent to the VCE.
        /// </summary>
        public byte[] LogData { get; set; }
    }
}
