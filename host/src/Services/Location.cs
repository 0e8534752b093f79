// Stands in for the Android head project's ILocation service.
using System;
using BeldaRen.Interfaces;

namespace BeldaRen.Host.Services
{
    /// <summary>
    /// This machine has no location switch, so the location service counts as on; the settings
    /// screen the device would open is written to standard output.
    /// </summary>
    public class Location : ILocation
    {
        public bool IsLocationServiceEnabled()
        {
            return true;
        }

        public void OpenLocationSetting()
        {
            Console.WriteLine("[settings] android.settings.LOCATION_SOURCE_SETTINGS");
        }
    }
}
