namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// Represents a string value record.
    /// All implementing class shall implement ICloneable and from ICloneable the clone() method 
    /// with a Deep copy to fulfill bulkdata.CurrentValues requirements.
    /// </summary>

    public interface IStringRecord : IPrimitiveRecord
    {
        /// <summary>
        /// Gets the maximum length of a string.
        /// </summary>
        int MaxBytes { get; }
        
        /// <summary>
        /// Gets the input validation regex.
        /// </summary>
        string InputValidation { get; }

        /// <summary>
        /// centralizing the responsibility for the storage size given a string.
        /// </summary>
        /// <param name="value">The string.</param>
        /// <returns>the storage size</returns>
        uint GetStorageSize(string value);
    }

    //This interface shall not be exposed outside the database layer  to avoid inconsistent modifications
    internal interface IStringRecordBuilder : IPrimitiveRecordBuilder
    {
        /// <summary>
        /// Gets or sets the maximum length of a string.
        /// </summary>
        int DataSize { get; set; }

        /// <summary>
        /// Gets or sets input validation regex.
        /// </summary>
        string InputValidation { get; set; }

    }

}
