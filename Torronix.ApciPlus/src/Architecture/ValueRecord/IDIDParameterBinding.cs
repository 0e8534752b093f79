namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// Represents a binding (association) to a data identifier. Only readable with data identifier supported.
    /// The instance can be used as read only when it is provided by the parameter manager interface i.e. do not modify the properties
    /// </summary>    
    public interface IDIDParameterBinding
    {
        /// <summary>
        /// Gets The Parameter Big Endian Flag from PID_INFO_TABLE
        /// </summary>
        bool IsBigEndian { get; }

        /// <summary>
        /// Gets the Parameter Data Identifier from PID_INFO_TABLE
        /// </summary>
        ushort DataIdentifier { get; }

        /// <summary>
        /// Gets further read access level.
        /// </summary>
        byte ReadAccessLevel { get; }
        
        /// <summary>
        /// Gets the Read and Write Access level.
        /// </summary>
        byte ReadWriteAccessLevel { get; }

        /// <summary>
        /// Gets the size of DID
        /// </summary>
        uint DidDataSize { get; }
        /// <summary>
        /// Returns a separate binding. Modify the clone, because instances handed out by the
        /// parameter manager must be treated as read only.
        /// </summary>
        IDIDParameterBinding Clone();
    }
}
