/*
 * Log severities, numbered from Debug at 0 up to Fatal at 4.
 */
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Logging
{
    public enum Level
    {
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }
}
