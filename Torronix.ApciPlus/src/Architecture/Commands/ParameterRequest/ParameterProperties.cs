/*
 * Wraps a ParameterProperty flag set, with tests for any or all bits of a mask and value equality
 * on the flags.
 */
namespace Torronix.ApciPlus.Architecture.Commands.ParameterRequest
{
    using Torronix.ApciPlus.Architecture;

    public class ParameterProperties : IParameterProperties
    {
        public ParameterProperties()
        {
        }

        public ParameterProperties(ParameterProperty flags)
        {
            Flags = flags;
        }

        public ParameterProperty Flags { get; set; }

        public bool HasFlag(ParameterProperty propertyMask)
        {
            // True when at least one bit of the mask is set. For example, flags 0110 with mask
            // 0011 share 0010, so this returns true while HasAllFlags returns false.
            return (this.Flags & propertyMask) > 0;
        }

        public bool HasAllFlags(ParameterProperty propertyMask)
        {
            return (this.Flags & propertyMask) == propertyMask;
        }

        public bool Equals(ParameterProperties other)
        {
            if (other == null)
            {
                return false;
            }

            // With no operator overload in this class, == is a reference check here and acts as a
            // shortcut for comparing an instance with itself.
            if (this == other)
            {
                return true;
            }

            // Both enum values are boxed and compared by value, so two instances with the same
            // flags are equal.
            return object.Equals((object)other.Flags, (object)this.Flags);                    
        }

        public override bool Equals(object other)
        {
            if (other == null)
            {
                return false;
            }

            if (this == other)
            {
                return true;
            }

            return this.Equals(other as ParameterProperties);
        }

        public override int GetHashCode()
        {
            return this.Flags.GetHashCode();
        }
    }
}
