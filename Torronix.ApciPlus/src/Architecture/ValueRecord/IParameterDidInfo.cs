namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// Data Record class to get the parameter Data Identifier and DataSize
    /// </summary>
    public interface IParameterDidInfo
    {
        /// <summary>
        /// Gets the Parameter Code
        /// </summary>
        string ParameterCode { get; }

        /// <summary>
        /// Gets the Parameter Data Identifier
        /// </summary>
        ushort DID { get; }

        /// <summary>
        /// Gets Parameter Data Size
        /// </summary>
        uint DataSize { get; }
    }
}
