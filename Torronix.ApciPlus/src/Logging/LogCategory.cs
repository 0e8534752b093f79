using System;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Logging
{
    /// <summary>
    /// Bit flags, so categories combine with OR; each new value needs its own unused bit.
    /// </summary>
    [Flags]
    public enum LogCategory
    {
        Error = 1 << 0,                     // Errors
        Communication = 1 << 1,             // Communication between TL and Windows DLL:s
        Api = 1 << 2,                       // Communication with stakeholders
        SwdlStatistics = 1 << 3,
        Application = 1 << 4,
        LowLevelCommunication = 1 << 5,
    }
}
