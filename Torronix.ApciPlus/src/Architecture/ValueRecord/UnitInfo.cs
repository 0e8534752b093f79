/*
 * The unit a value is shown in, with the number of decimals to show it with.
 */
namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    internal class UnitInfo
    {
        public UnitInfo(IUnit unit, int numberOfDecimals)
        {
            Unit = unit;
            NumberOfDecimals = numberOfDecimals;
        }

        public IUnit Unit { get; }

        public int NumberOfDecimals { get; }
    }
}
