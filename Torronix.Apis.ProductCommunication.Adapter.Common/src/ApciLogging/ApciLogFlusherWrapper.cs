/*
 * Forwards Flush to the static ModuleLog, so callers can depend on IApciLogFlusher and substitute
 * it.
 */
using static Torronix.ApciPlus.Logging.LogOffice;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.ApciLogging
{
    /// <summary>
    /// Wrapper for flushing ApciLogs.
    /// </summary>
    public class ApciLogFlusherWrapper : IApciLogFlusher
    {
        public void Flush()
        {
            ModuleLog.Flush();
        }
    }
}
