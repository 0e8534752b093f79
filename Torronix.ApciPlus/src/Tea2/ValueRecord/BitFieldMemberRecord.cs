/*
 * Turns a bit-field member description into a record that reads its bits from a shared
 * DataStorage. A scalar member becomes a ScalarRecord limited to the range its bits can hold, and
 * an enum member becomes an EnumRecord; both carry the member's start bit and bit count. The typed
 * accessors then narrow the held record and throw when it is not the requested kind.
 */
using System;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;
using Torronix.ApciPlus.Tea2.DataSource;

namespace Torronix.ApciPlus.Tea2.ValueRecord
{
    class BitFieldMemberRecord : IBitFieldMemberRecord
    {
        public BitFieldMemberRecord(BitFieldMember member, DataStorage storage, bool isTableType)
        {
            Identifier = member.Identifier;
            Caption = member.Caption;
            StartBit = member.StartBit;
            Size = member.NoOfBits;

            // Smallest whole number of bytes that holds the bits, e.g. 12 bits give 1 + 11 / 8 =
            // 2, and 8 bits give 1.
            byte dataSize = (byte)(1 + (member.NoOfBits - 1) / 8);
            
            if (member is BitFieldScalarMember)
            {
                // Obtain Width of Storage and other fields
                IPhysicalDimension noPhysicalDimension = new PhysicalDimension("0", new TextPropertyValue("N/A"), true);
                Unit noUnit = new Unit("0", new TextPropertyValue("N/A"), noPhysicalDimension, true);

                // Largest unsigned value the bits can hold, e.g. 12 bits give 4095; the minimum is
                // 0, and the unit has id "0" and caption N/A.
                double maxValue = Math.Pow(2, member.NoOfBits) - 1;

                ValueRecord = new ScalarRecord(0, maxValue, dataSize, 
                                               noUnit, 0, storage, // numberOfDecimals is always 0
                                               member.StartBit, member.NoOfBits, isTableType); 
            }
            else if(member is BitFieldEnumMember enumMember)
            {
                // Enum values are copied into a new list. A member of neither kind leaves
                // ValueRecord null.
                ValueRecord = new EnumRecord(dataSize, enumMember.EnumCaption, 
                                             new System.Collections.Generic.List<EnumValue>(enumMember.EnumValues), 
                                             enumMember.EnumCode, storage, 
                                             enumMember.StartBit, enumMember.NoOfBits, isTableType);
            }
        }

        public BitFieldMemberRecord(BitFieldMemberRecord other, DataStorage parentStorage)
        {
            Identifier = other.Identifier;
            Caption = other.Caption;
            StartBit = other.StartBit;
            Size = other.Size;
            // The value record is cloned onto the parent's storage, so the copy reads its new
            // owner's bytes.
            ValueRecord = other.ValueRecord.Clone(parentStorage);
        }

        private IPrimitiveRecord PrimitiveRecord
        {
            get
            {
                // Throws unless the held record is primitive. EnumRecord and ScalarRecord build on
                // this and throw again when the kind does not match.
                if (ValueRecord.IsPrimitive)
                {
                    return (IPrimitiveRecord)ValueRecord;
                }
                throw new InvalidOperationException("Not a primitive record.");
            }
        }
        IPrimitiveRecord IBitFieldMemberRecord.ValueRecord => PrimitiveRecord;
        public IEnumRecord EnumRecord
        {
            get
            {
                if (PrimitiveRecord.IsEnum)
                {
                    return (IEnumRecord)PrimitiveRecord;
                }
                throw new InvalidOperationException("Not an enum record.");
            }
        }
        public IScalarRecord ScalarRecord
        {
            get
            {
                if (PrimitiveRecord.IsScalar)
                {
                    return (IScalarRecord)PrimitiveRecord;
                }
                throw new InvalidOperationException("Not a scalar record.");
            }
        }

        public string Identifier { get; }
        public string Caption { get; }
        public int StartBit { get; }
        public int Size { get; }
        internal IBitFieldMemberable ValueRecord { get; set; }

        public override int GetHashCode()
        {
            // The hash uses only the identifier, which agrees with Equals because equal members
            // must share an identifier.
            return Identifier.GetHashCode();
        }

        public override bool Equals(object other)
        {
            return Equals(other as BitFieldMemberRecord);
        }

        public bool Equals(BitFieldMemberRecord other)
        {
            return other != null && Identifier.Equals(other.Identifier) && ValueRecord.Equals(other.ValueRecord);
        }
    }
}
