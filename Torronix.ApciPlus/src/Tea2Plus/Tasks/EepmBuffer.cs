/*
 * Sizes EEPROM read and write requests against a buffer made of fixed segments.
 * CalculateBufferSize splits a size into blocks of MaxRecord, and each block gets its own header
 * and padding in whole segments. Each instance also keeps a running tally: Append adds to Used,
 * Clear zeroes it, and Unused reports Limit minus Used. The static constructor builds a shared
 * Default configuration, which the parameterless constructor copies.
 */
namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    /// <summary>
    /// This EEPROM buffer space calculator is designed for EepmReadTask and EepmWriteTask,
    /// where the OID is uint32 type only.
    /// It is not intended to be used by another classes.
    /// </summary>
    internal class EepmBuffer
    {
        /// <summary>
        /// Default buffer configuration
        /// </summary>
        public static EepmBuffer Default = null;

        /// <summary>
        /// Flag for obsolete OPC buffer (v1528) and OPC buffer size calculation (v1845)
        /// </summary>
        public static bool Enabled = false;

        /// <summary>
        /// Maximum number of record per node
        /// </summary>
        public readonly uint MaxRecord;

        /// <summary>
        /// Header size on each buffer segment
        /// </summary>
        public readonly uint Header;

        /// <summary>
        /// Size of buffer segment excluding header
        /// </summary>
        public readonly uint Segment;

        /// <summary>
        /// Maximum bytes available
        /// </summary>
        public uint Limit;

        static EepmBuffer()
        {
            // Runs before the type is first used, so Default already exists when the parameterless
            // constructor copies it.
            ResetToDefault();
        }

        /// <summary>
        /// Create a new empty buffer instance with the default configuration
        /// </summary>
        public EepmBuffer() : this(Default)
        {
            // The copy constructor also takes Default's Used, so this call zeroes it and the new
            // instance starts empty.
            Clear();
        }

        /// <summary>
        /// Create a copy of another buffer instance
        /// </summary>
        /// <param name="other">The source buffer to copy from</param>
        public EepmBuffer(EepmBuffer other)
        {
            MaxRecord = other.MaxRecord;
            Header = other.Header;
            Segment = other.Segment;
            Limit = other.Limit;
            // Used is copied as well, so the copy continues the source's tally.
            Used = other.Used;
        }

        public EepmBuffer(uint maxRecord, uint header, uint segment, uint limit)
        {
            MaxRecord = maxRecord;
            Header = header;
            Segment = segment;
            Limit = limit;
            Clear();
        }

        public static void ResetToDefault()
        {
            // Replacing Default leaves instances that were already copied from the old Default
            // unchanged.
            Default = new EepmBuffer(144, 10, 16, 512);
        }

        /// <summary>
        /// Zeroing Used amount
        /// </summary>
        public void Clear()
        {
            Used = 0;
        }

        public uint Unused
        {
            get
            {
                // Both values are uint, so this subtraction assumes Used has not grown past Limit.
                return Limit - Used;
            }
        }

        /// <summary>
        /// Reserve buffer space
        /// </summary>
        /// <param name="bufferSize">Amount of buffer to reserve</param>
        public void Append(uint bufferSize)
        {
            // The amount is added without any check against Limit.
            Used += bufferSize;
        }

        /// <summary>
        /// Calculates buffer space required for the size.
        /// </summary>
        /// <param name="size">Number of bytes of data required</param>
        /// <returns>Buffer size required with header and wasted space included</returns>
        public uint CalculateBufferSize(uint size)
        {
            // Allocate required buffer
            uint bufferSize = size / MaxRecord * CalculateSegments(MaxRecord) * Segment;
            // Example with the defaults: for size 300, the two full blocks take 2*11*16=352 and
            // the remainder 12 takes 3*16=48, giving 400.
            uint modulo = size % MaxRecord;
            if (modulo > 0)
            {
                bufferSize += CalculateSegments(modulo) * Segment;
            }
            return bufferSize;
        }

        /// <summary>
        /// Determine number of buffer segments required for non zero size.
        /// </summary>
        /// <param name="size">Must not be zero</param>
        /// <returns>Number of segment</returns>
        /// <remarks>
        /// 1 byte would still require a full buffer segment.
        /// </remarks>
        private uint CalculateSegments(uint size)
        {
            // Takes the ceiling of (size+Header)/Segment and adds one more segment; for 144 that
            // is (144+10+31)/16 = 11.
            return (size + Header + Segment + Segment - 1) / Segment;
        }

        public uint Used { get; private set; }
    }
}
