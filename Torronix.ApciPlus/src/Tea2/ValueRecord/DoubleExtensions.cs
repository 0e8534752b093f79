/*
 * Compares doubles the way stored values are compared: equal when they agree to the given number
 * of decimal places (both NaN also counts as equal).
 */
using System;

namespace Torronix.ApciPlus.Tea2.ValueRecord
{
    internal static class DoubleExtensions
    {
        /// <summary>
        /// True when value and other differ by less than half a unit of the last decimal place
        /// kept, e.g. 1.0000004 approximates 1.0 with 6 decimals, 1.000001 does not.
        /// </summary>
        public static bool Approximates(this double value, double other, int decimals)
        {
            if (double.IsNaN(value) || double.IsNaN(other))
            {
                return double.IsNaN(value) && double.IsNaN(other);
            }

            if (double.IsInfinity(value) || double.IsInfinity(other))
            {
                return value.Equals(other);
            }

            return Math.Abs(value - other) < 0.5 * Math.Pow(10, -decimals);
        }
    }
}
