/*
 * Declares two queries that each return a version string for a given connection.
 */
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.GenericRp1210
{
    public interface IDetailedVersion
    {
        string GetFirmwareVersion(IConnection connection);
        string GetDllFileVersion(IConnection connection);
    }
}
