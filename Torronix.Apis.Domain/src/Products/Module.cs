/*
 * Base for the modules a Node holds, made of a type and a part number with value equality. Derived
 * modules extend it by chaining to base.Equals and base.GetHashCode and appending to text such as
 * "Type PN:part".
 */
using System;

namespace Torronix.Apis.Domain.Products
{
    public abstract class Module
    {
        public ModuleType Type { get; }

        public string PartNumber { get; }

        protected Module(ModuleType type, string partNumber)
        {
            Type = type;
            PartNumber = partNumber;
        }

        public override string ToString()
        {
            return string.Format("{0} PN:{1}", Type, PartNumber);
        }

        public override bool Equals(object obj)
        {
            var other = obj as Module;

            // Accepts only a Module of the same concrete type, so a derived module never equals a
            // plain one.
            return other != null &&
                    GetType() == other.GetType() &&
                    Type == other.Type &&
                   string.Equals(PartNumber, other.PartNumber);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Hashes only Type and PartNumber, so subclasses with equal base fields share this
                // hash while Equals still tells their concrete types apart.
                return ((int)Type * 397) ^ (PartNumber != null ? PartNumber.GetHashCode() : 0);
            }
        }
    }
}
