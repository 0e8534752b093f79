namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// Represents a Blob member (byte-array) in an ECU memory area.
    /// </summary>
    public interface IBlobRecord : IValueRecord
    {
        
        /// <summary>
        /// Gets or sets byte at the specified index.
        /// </summary>
        /// <param name="index">Index of byte to set or get.</param>
        /// <returns>Value at given index.</returns>
        byte this[int index] { get; set; }

        /// <summary>
        /// Gets or sets all data in bytes in the BlobRecord.
        /// </summary>
        byte[] Bytes { get; set; }
    }

    //This interface shall not be exposed outside the database layer  to avoid inconsistent modifications
    internal interface IBlobRecordBuilder : IValueRecordBuilder
    {
        /// <summary>
        /// Number of bytes held by the blob.
        /// </summary>
        int Size { get; set; }
    }

}
