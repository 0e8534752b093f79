/*
 * Wraps the flags for an entity request and answers flag queries on them. Equality is based only
 * on Flags, so two instances with the same flags compare equal and hash alike.
 */
using System;
using Torronix.ApciPlus.Checking;

namespace Torronix.ApciPlus.Tea2Plus.Commands.DoipEntityRequest
{
    /// <summary>
    ///     Doip entity request properties
    /// </summary>
    internal class DoipEntityRequestProperties
    {
        public DoipEntityRequestProperties(EntityRequestProperty flags)
        {
            this.Flags = flags;
        }

        /// <summary>
        ///     Flags for the Doip Entity Request
        /// </summary>
        public EntityRequestProperty Flags { get; set; }
        
        /// <summary>
        ///     Checks if the input property is available in the flags property
        /// </summary>
        /// <param name="propertyMask">Check mask</param>
        /// <returns>Result of the check</returns>
        public bool HasFlag(EntityRequestProperty propertyMask)
        {
            // True when any bit of the mask is set in Flags. Example: Flags = A|B with mask B|C
            // gives true; a zero mask always gives false.
            return ((int)this.Flags & (int)propertyMask) > 0;
        }

        /// <summary>
        ///     Check if the input flag combination is available in the Flags
        /// </summary>
        /// <param name="propertyMask">Checkmask</param>
        /// <returns>Result of the check</returns>
        public bool HasAllFlags(EntityRequestProperty propertyMask)
        {
            // True only when every bit of the mask is set; with Flags = A|B, mask B|C gives false,
            // and a zero mask always gives true.
            return (this.Flags & propertyMask) == propertyMask;
        }

        /// <summary>
        ///     Compare the input object with this instance
        /// </summary>
        /// <param name="other">The object to be compared</param>
        /// <returns>Result of the comparison</returns>
        public bool Equals(DoipEntityRequestProperties other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The static object.Equals boxes both enum values and compares them by value.
            return Equals(other.Flags, this.Flags);
        }

        /// <summary>
        ///     Compare the input object with this instance
        /// </summary>
        /// <param name="obj">The object to be compared</param>
        /// <returns>Result of the comparison</returns>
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

            // Requires the exact runtime type, so an instance of a derived class never equals a
            // base instance through this overload.
            if (obj.GetType() != typeof(DoipEntityRequestProperties))
            {
                return false;
            }

            return this.Equals((DoipEntityRequestProperties)obj);
        }

        /// <summary>
        ///     Creates a hash code for this instance
        /// </summary>
        /// <returns>Hash code for this instance</returns>
        public override int GetHashCode()
        {
            // Matches Equals by hashing Flags alone; since Flags has a public setter, the hash
            // follows its current value.
            return this.Flags.GetHashCode();
        }
    }
}
