/*
 * Supplies a device identifier as a string through a single method.
 */
namespace Torronix.Apis.Security
{
    public interface IDeviceIdReader
    {
        string GetDeviceId();
    }
}
