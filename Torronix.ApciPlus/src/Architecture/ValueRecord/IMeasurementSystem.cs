using System;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// Represents a measurement system, often translated to network(from Swedish)
    /// </summary>
    public interface IMeasurementSystem
    {
        /// <summary>
        /// Gets the id of the measurement system.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is Tea2 Supported.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is tea2 supported; otherwise, <c>false</c>.
        /// </value>
        bool IsTea2Supported { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is tea2 plus supported.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is tea2 plus supported; otherwise, <c>false</c>.
        /// </value>
        bool IsTea2PlusSupported { get; }

        /// <summary>
        /// Gets the tea2 id.
        /// </summary>
        string Tea2Id { get; }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        string ToString();

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        bool Equals(object other);

        /// <summary>
        /// Determines whether the specified <see cref="IMeasurementSystem" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="IMeasurementSystem" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="IMeasurementSystem" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        bool Equals(IMeasurementSystem other);

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        int GetHashCode();

        /// <summary>
        /// Determines whether the previous names of the two measurement systems is the same.
        /// </summary>
        /// <param name="other">The measurement system to compare with.</param>
        /// <returns>
        /// True if the previous names are the same
        /// </returns>
        bool IsNameSame(IMeasurementSystem other);
    }
}
