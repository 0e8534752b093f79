/*
 * Three reasons a flush can be triggered: manual, error or automatic.
 */
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Logging
{
    internal enum FlushReason
    {
        Manual,
        Error,
        Auto
    }
}
