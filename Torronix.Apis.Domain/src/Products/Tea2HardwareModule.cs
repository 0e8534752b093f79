/*
 * A hardware module that also carries a field number, shown after the serial, as in "Type PN:p
 * SN:s FN:f".
 */
using System;

namespace Torronix.Apis.Domain.Products
{
    public class Tea2HardwareModule : HardwareModule
    {
        public string FieldNumber { get; }

        public Tea2HardwareModule(ModuleType type, string partNumber, string serialNumber, string fieldNumber) : base(type, partNumber, serialNumber)
        {
            FieldNumber = fieldNumber;
        }

        public override string ToString()
        {
            return base.ToString() + " FN:" + FieldNumber;
        }

        public override bool Equals(object obj)
        {
            var other = obj as Tea2HardwareModule;
            if (other == null)
            {
                return false;
            }

            // Chains through HardwareModule and Module, so a match needs the same concrete type,
            // Type, part number, serial and field number.
            return base.Equals(obj) && string.Equals(FieldNumber, other.FieldNumber);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (base.GetHashCode() * 397) ^ (FieldNumber != null ? FieldNumber.GetHashCode() : 0);
            }
        }
    }
}
