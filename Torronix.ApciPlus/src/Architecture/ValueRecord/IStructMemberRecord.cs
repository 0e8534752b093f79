using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// Represent a single member in a IStructRecord.
    /// </summary>
    public interface IStructMemberRecord
    {
        /// <summary>
        /// Gets the valuerecord corresponding to the member.
        /// </summary>
        IValueRecord ValueRecord { get; }

        /// <summary>
        /// Gets the identifier of the member within the struct.
        /// </summary>
        string Identifier { get; }

        /// <summary>
        /// Gets the caption of the member.
        /// </summary>
        string Caption { get; }
    }
    
}
