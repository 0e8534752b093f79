/*
 * Parameter access modes; ReadOnly is zero and so is the default.
 */
namespace Torronix.Apis.Domain.Parameters
{
    public enum AccessModeType
    {
        ReadOnly = 0,
        WriteOnly,
        ReadWrite
    }
}
