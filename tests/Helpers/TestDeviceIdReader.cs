/*
 * Reports the fixed device id "device-1" on every call.
 */
using Torronix.Apis.Security;

namespace BeldaRen.Tests.Helpers
{
    public class TestDeviceIdReader : IDeviceIdReader
    {
        public string GetDeviceId() => "device-1";
    }
}
