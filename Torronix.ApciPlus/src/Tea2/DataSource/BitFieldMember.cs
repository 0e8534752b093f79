/*
 * Describes a named slice of bits, given by its start bit and bit count; the enum variant adds a
 * code, a caption and the EnumValue entries that slice may take.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Tea2.ValueRecord;

namespace Torronix.ApciPlus.Tea2.DataSource
{
    public abstract class BitFieldMember
    {
        public string Identifier { get; set; }

        public string Caption { get; set; }

        public byte StartBit { get; set; }

        public byte NoOfBits { get; set; }
    }

    public class BitFieldScalarMember : BitFieldMember
    {
    }

    public class BitFieldEnumMember : BitFieldMember
    {
        public int EnumCode { get; set; }

        public string EnumCaption { get; set; }

        public IEnumerable<EnumValue> EnumValues { get; set; }
    }
}
