namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// Stores the bytes position in data portion of the valuerecord     
    /// </summary>
    public interface IValueRecordStorageOffset
    {
        /// <summary>
        /// Gets the ValueRecord Offset to determine the location of the parameter within the ValueRecord. Offsets are cumulative.
        /// </summary>
        int RecordOffset { get; }
    }
}
