/*
 * Maps values between the unit a record stores them in and the unit they are shown in: Convert
 * turns a stored value into a shown one, Restore turns it back, and GetUnitInfo tells the shown
 * unit and its number of decimals. No other display unit is chosen in this library, so values are
 * shown in the unit of their record and both directions leave them unchanged.
 */
namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    internal static class AutoConverter
    {
        public static UnitInfo GetUnitInfo(int numberOfDecimals, IUnit unit)
        {
            return new UnitInfo(unit, numberOfDecimals);
        }

        public static double Convert(double value, IUnit unit)
        {
            return value;
        }

        public static PrimitiveValue Convert(PrimitiveValue value, IUnit unit)
        {
            return value;
        }

        public static double Restore(double value, IUnit unit)
        {
            return value;
        }

        public static PrimitiveValue Restore(PrimitiveValue value, IUnit unit)
        {
            return value;
        }
    }
}
