/*
 * Data shape serialized as JSON: queued log lines plus device identifier.
 */
using System.Collections.Concurrent;

namespace Torronix.Apis.Logging.OnlineLogProvider
{
    public class LogItem
    {
        public ConcurrentQueue<string> Logs { get; set; }

        public string DeviceId { get; set; }
    }
}
