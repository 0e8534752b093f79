/*
 * Axis kinds; X is zero and so is the default.
 */
namespace Torronix.Apis.Domain.Parameters.MetaData
{
    public enum AxisType
    {
        X = 0,
        Y,
        Z,
        Other
    }
}
