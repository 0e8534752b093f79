/*
 * Groups two long timeout values, set by the caller, for node requests.
 */
namespace Torronix.ApciPlus.Tea2
{
    public class NodeRequestCustomTimeouts
    {
        public long NodeDetectionTimeMs { get; set; }

        public long Pid243Timeout { get; set; }
    }
}
