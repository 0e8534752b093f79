// Stands in for the Android head project's device id reader (Settings.Secure.ANDROID_ID).
using System;
using System.IO;
using Torronix.Apis.Security;

namespace BeldaRen.Host.Services
{
    /// <summary>
    /// This machine's id: /etc/machine-id where the system has one, else the machine name.
    /// </summary>
    public class DeviceIdReader : IDeviceIdReader
    {
        const string MachineIdFile = "/etc/machine-id";

        public string GetDeviceId()
        {
            return File.Exists(MachineIdFile) ? File.ReadAllText(MachineIdFile).Trim() : Environment.MachineName;
        }
    }
}
