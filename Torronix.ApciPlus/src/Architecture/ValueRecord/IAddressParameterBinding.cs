using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// Represents a binding (association) to an parameter in a memory area.
    /// The instance can be used as read only when it is provided by the parameter manager interface i.e. do not modify the properties
    /// </summary>
    public interface IAddressParameterBinding
    {
        /// <summary>
        /// Gets or sets memory used for the associated parameter
        /// </summary>
        IMemoryRange MemoryRange { get; }
        /// <summary>
        /// Parameter big endian flag
        /// </summary>
        bool IsBigEndian { get; }
        /// <summary>
        /// 2 byte data element alignment
        /// </summary>
        int Alignment2 { get; }
        /// <summary>
        /// 4 byte data element alignment
        /// </summary>
        int Alignment4 { get; }
        /// <summary>
        /// 8 byte data element alignment
        /// </summary>
        int Alignment8 { get; }
        /// <summary>
        /// Alignment of all elements belonging sequential to a parameter declared as Struct
        /// </summary>
        int StructAlignment { get; }
        /// <summary>
        /// Defines the write access needed to write the  referenced parameter.
        /// </summary>
        byte AccessLevel { get; }

        /// <summary>
        /// Returns a separate binding. Change the clone, not an instance handed out by the
        /// parameter manager, because those instances must be treated as read only.
        /// </summary>
        IAddressParameterBinding Clone();
    }
}
