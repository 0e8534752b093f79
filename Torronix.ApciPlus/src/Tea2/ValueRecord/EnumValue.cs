/*
 * Describes one enum entry as a numeric value, a caption and a byte code, and compares entries
 * field by field.
 */
namespace Torronix.ApciPlus.Tea2.ValueRecord
{
    public sealed class EnumValue
    {
        public double value;

        public string caption;

        public byte enumValueCode;

        public bool Equals(EnumValue other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Value is compared with ==, so an entry whose value is NaN is unequal even to a copy
            // of itself; only the ReferenceEquals check above matches it.
            return other.value == value &&
                   Equals(other.caption, caption) &&
                   other.enumValueCode == enumValueCode;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Requires the exact type; because the class is sealed, this only rules out objects of
            // other types.
            if (obj.GetType() != typeof (EnumValue))
            {
                return false;
            }
            return Equals((EnumValue) obj);
        }

        public override int GetHashCode()
        {
            // Multiplying by 397 before each XOR makes the field order matter, and unchecked lets
            // the product wrap around instead of throwing.
            unchecked
            {
                var hash = value.GetHashCode();
                hash = (hash*397) ^ (caption != null ? caption.GetHashCode() : 0);
                hash = (hash*397) ^ enumValueCode.GetHashCode();
                return hash;
            }
        }
    }
}
