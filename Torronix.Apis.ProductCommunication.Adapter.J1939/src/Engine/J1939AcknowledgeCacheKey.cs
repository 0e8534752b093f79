/*
 * Represents a cache key that pairs a node address with a parameter group number. Two keys are
 * equal when both values match. All equality paths (the typed Equals overloads, the object
 * override, and the == and != operators) funnel into the Equals overload that takes this class.
 * GetHashCode mixes the same two fields, so equal keys always hash alike.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Engine
{
    using System;

    /// <summary>
    /// Implements the <see cref="IJ1939AcknowledgeCacheKey"/>. Contains the key members used in the cache.
    /// </summary>
    /// <seealso cref="IJ1939AcknowledgeCacheKey" />
    public class J1939AcknowledgeCacheKey : IJ1939AcknowledgeCacheKey, IEquatable<IJ1939AcknowledgeCacheKey>, IEquatable<J1939AcknowledgeCacheKey>
    {
        public J1939AcknowledgeCacheKey(byte address, int pgn)
        {
            // Both properties are get-only and set only here, so a key's hash cannot change while
            // it sits in a cache.
            this.Address = address;
            this.Pgn = pgn;
        }

        /// <summary>
        /// Gets the Address.
        /// </summary>
        /// <value>
        /// The Address.
        /// </value>
        public byte Address { get; }

        /// <summary>
        /// Gets the PGN.
        /// </summary>
        /// <value>
        /// The Parameter Group Number (PGN) of the message.
        /// </value>
        public int Pgn { get; }

        /// <summary>
        /// Determines whether the specified other is equal to this instance.
        /// </summary>
        /// <param name="other">The other object to compare with.</param>
        /// <returns>
        ///   <c>true</c> if the objects are equal; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(J1939AcknowledgeCacheKey other)
        {
            // Inside this class, == resolves to the overloaded operator, which calls
            // object.Equals. That helper settles null cases itself before calling any instance
            // Equals, so this check does not recurse.
            if (other == null)
            {
                return false;
            }

            // Same instance: skips the field comparison.
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return this.Address == other.Address &&
                   this.Pgn == other.Pgn;
        }

        /// <summary>
        /// Determines whether the specified other is equal to this instance.
        /// </summary>
        /// <param name="other">The other object to compare with.</param>
        /// <returns>
        ///   <c>true</c> if the objects are equal; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(IJ1939AcknowledgeCacheKey other)
        {
            // An implementation of the interface other than this class casts to null, so it never
            // compares equal, even with matching Address and Pgn.
            return this.Equals(other as J1939AcknowledgeCacheKey);
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Any object that is not this class, including null, yields false.
            return this.Equals(obj as J1939AcknowledgeCacheKey);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance that is suitable for use in hashing algorithms and data structures such as a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // The byte's hash is its value, so Address 2 and Pgn 100 give 2 * 397 = 794, and 794 ^
            // 100 = 894. The product is at most 255 * 397 = 101235, so it cannot overflow.
            return (this.Address.GetHashCode() * 397) ^ this.Pgn;
        }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="left">The left hand side operator.</param>
        /// <param name="right">The right hand side operator.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator ==(J1939AcknowledgeCacheKey left, J1939AcknowledgeCacheKey right)
        {
            // This is the static object.Equals, so two nulls are equal, one null is unequal, and
            // otherwise the override of Equals(object) decides.
            return Equals(left, right);
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="left">The left hand side operator.</param>
        /// <param name="right">The right hand side operator.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator !=(J1939AcknowledgeCacheKey left, J1939AcknowledgeCacheKey right)
        {
            return !Equals(left, right);
        }
    }
}
