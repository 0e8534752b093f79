/*
 * Converts a physical value from one unit to another of the same physical dimension through the
 * SI value, as IUnit describes: SI = (value + OffsetSIToUnit) / FactorSIToUnit and
 * value = SI * FactorSIToUnit - OffsetSIToUnit, with the sign of the value inverted where the unit
 * says so. The result is rounded to the given number of decimals.
 */
using System;
using Torronix.ApciPlus.Architecture.ValueRecord;

namespace Torronix.ApciPlus.Architecture.Entities
{
    internal class UnitConverter
    {
        /// <summary>
        /// A value converted into another unit.
        /// </summary>
        internal class ConvertedValue
        {
            internal ConvertedValue(PrimitiveValue value)
            {
                Value = value;
            }

            public PrimitiveValue Value { get; }
        }

        internal ConvertedValue Convert(PrimitiveValue value, IUnit from, IUnit to, int numberOfDecimals)
        {
            double physical = value;
            if (from.InvertCalculationSIToUnit)
            {
                physical = -physical;
            }

            double si = (physical + from.OffsetSIToUnit) / from.FactorSIToUnit;
            double converted = si * to.FactorSIToUnit - to.OffsetSIToUnit;
            if (to.InvertCalculationSIToUnit)
            {
                converted = -converted;
            }

            return new ConvertedValue(Math.Round(converted, Math.Max(0, Math.Min(15, numberOfDecimals))));
        }
    }
}
