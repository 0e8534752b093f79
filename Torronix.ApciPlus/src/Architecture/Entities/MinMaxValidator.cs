/*
 * Compares a value with a minimum or maximum. Values arrive after unit conversions and their
 * reverse, which leave tiny rounding differences, so a value that differs from the limit by no
 * more than such a difference counts as equal to it.
 */
using System;

namespace Torronix.ApciPlus.Architecture.Entities
{
    internal static class MinMaxValidator
    {
        /// <summary>
        /// Relative difference up to which two values count as equal.
        /// </summary>
        private const double RelativeTolerance = 1e-9;

        internal static bool IsGreaterThanMax(double value, double max)
        {
            return value > max && !AreEqual(value, max);
        }

        internal static bool IsLessThanMin(double value, double min)
        {
            return value < min && !AreEqual(value, min);
        }

        private static bool AreEqual(double a, double b)
        {
            return Math.Abs(a - b) <= RelativeTolerance * Math.Max(Math.Abs(a), Math.Abs(b));
        }
    }
}
