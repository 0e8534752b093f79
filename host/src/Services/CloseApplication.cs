// Stands in for the Android head project's ICloseApplication service.
using System;
using BeldaRen.Interfaces;

namespace BeldaRen.Host.Services
{
    /// <summary>
    /// Closing the app ends the host process, as closing the app ends it on the device.
    /// </summary>
    public class CloseApplication : ICloseApplication
    {
        public void closeApplication()
        {
            Console.WriteLine("[app closed]");
            Console.Out.Flush();
            Environment.Exit(0);
        }
    }
}
