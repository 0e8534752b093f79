using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// Describes a physical dimension for a unit of measurement.
    /// </summary>  
    public interface IPhysicalDimension : System.IEquatable<IPhysicalDimension>, ITextPropertyValue
    {
        /// <summary>
        /// Gets the caption for the dimension.
        /// </summary>
        string Caption { get; }

        /// <summary>
        /// Gets the global identifier for the physical dimension
        /// </summary>
        string Id { get; }

        /// <summary>
        /// True for all quantities, always false for all others
        /// </summary>
        bool IsApcidbQuantity { get; set; }
    }
}
