/*
 * Lists the axis kinds that IAxisRecord.Axis reports: X, Y, Z or Other.
 */
namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    public enum AxisType
    {
        X,
        Y,
        Z,
        Other
    }
}
