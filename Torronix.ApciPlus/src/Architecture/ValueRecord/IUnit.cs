using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// Describes the unit of measurement for a PrimitiveRecord.
    /// </summary>    
    public interface IUnit : System.IEquatable<IUnit>
    {
        /// <summary>
        /// Gets a value indicating whether or not this unit belongs to APCIDB.
        /// </summary>
        bool IsApciDbUnit { get; }
        /// <summary>
        /// Gets Default Unit caption.
        /// </summary>
        string Caption { get; }
        /// <summary>
        /// Gets the underlying physical dimension definition.
        /// </summary>
        IPhysicalDimension PhysicalDimension { get; }

        /// <summary>
        /// Factor for calculating physical value from a SI-value.
        /// </summary>
        /// <example>
        /// For temperature, the following calculations would be used:
        /// SI-value = (physical value + OffsetSIToUnit) / FactorSIToUnit;
        /// physical value = SI-value * FactorSIToUnit - OffsetSIToUnit;
        /// </example>
        double FactorSIToUnit { get; }
       
        /// <summary>
        /// Offset in physical value for calculating physical value from a SI-value.
        /// </summary>
        /// <example>
        /// <see cref="IUnit.FactorSIToUnit"/> for an example.
        /// </example>
        double OffsetSIToUnit { get; }
        /// <summary>
        /// Difference of number of decimals to be used when presenting Delta values
        /// </summary>
        int DeltaNumberOfDecimals { get; }
        /// <summary>
        /// Inverts the sign of the physical value when calculating the SI-value.
        /// </summary>
        /// <remarks>
        /// To be used for Celcius to Fahrenheit.
        /// </remarks>
        bool InvertCalculationSIToUnit { get; }

        /// <summary>
        /// Gets the Global Identifier of the unit.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Indicated if this is Tea2 or not
        /// </summary>
        bool IsTea2 { get; }
    }
}
