/*
 * Returns a new AndroidLogger for each requested name; ResetConfiguration does nothing.
 */
namespace Torronix.ApciPlus.Logging
{
    class LogManager
    {
        public static IApciLog GetLogger(string name)
        {
            return new AndroidLogger(name);
        }

        public static void ResetConfiguration()
        {
        }
    }
}
