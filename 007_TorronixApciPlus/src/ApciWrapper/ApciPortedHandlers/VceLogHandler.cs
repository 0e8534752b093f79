/*
 * Declares an empty internal static class with no members and no behavior.
 */
namespace Torronix.ApciPlus.ApciWrapper.ApciPortedHandlers
{
    internal static class VceLogHandler
    {
    }
}
