using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// Represent a single member of a BitFieldRecord. BitFieldMembers have all the common properties of a ValueRecord.
    /// </summary>
    public interface IBitFieldMemberRecord
    {
        /// <summary>
        /// Gets the member PrimitiveRecord.
        /// </summary>
        IPrimitiveRecord ValueRecord { get; }
        /// <summary>
        /// Gets the EnumRecord for a member, if it is an EnumRecord.
        /// </summary>
        IEnumRecord EnumRecord { get; }
        /// <summary>
        /// Gets the ScalarRecord for a member, if it is a ScalarRecord.
        /// </summary>
        IScalarRecord ScalarRecord { get; }
        /// <summary>
        /// Gets the global identifier of this member. Unique within BitField.
        /// </summary>
        string Identifier { get; }
        /// <summary>
        /// Gets the caption for this member.
        /// </summary>
        string Caption { get; }
        /// <summary>
        /// Gets the start bit of the member within the BitField
        /// </summary>
        /// <remarks>Bits are counted from the right, due to orientation of bit fields in ECU software</remarks>
        /// <example>The 4 LSBs of a bitfield would have a start bit of 0</example>
        int StartBit { get; }
        /// <summary>
        /// Gets the size, in bits, of the member within the BitField.
        /// </summary>
        int Size { get; }
    }
}
