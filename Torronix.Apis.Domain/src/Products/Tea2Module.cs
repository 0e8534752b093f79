/*
 * A module with a field number but no serial, so its text reads "Type PN:p FN:f" and it never
 * equals any HardwareModule.
 */
using System;

namespace Torronix.Apis.Domain.Products
{
    public class Tea2Module : Module
    {
        public string FieldNumber { get; }

        public Tea2Module(ModuleType type, string partNumber, string fieldNumber) : base(type, partNumber)
        {
            FieldNumber = fieldNumber;
        }

        public override string ToString()
        {
            return base.ToString() + " FN:" + FieldNumber;
        }

        public override bool Equals(object obj)
        {
            // Only another Tea2Module matches here; the base Module comparison also requires the
            // same concrete type.
            var other = obj as Tea2Module;
            if (other == null)
            {
                return false;
            }

            return base.Equals(obj) && string.Equals(FieldNumber, other.FieldNumber);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Layers the field number onto the base hash the same way Equals layers it onto
                // the base comparison, so equal modules keep equal hashes.
                return (base.GetHashCode() * 397) ^ (FieldNumber != null ? FieldNumber.GetHashCode() : 0);
            }
        }
    }
}
