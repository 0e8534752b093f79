/*
 * Gives implementing sessions a read-only ITimeMonitor property, so consumers can read the monitor
 * but cannot replace it through this interface.
 */
using Torronix.ApciPlus.Utilities;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;

namespace Torronix.ApciPlus.Tea2Plus.Sessions
{
    public interface ISecurityMonitorable
    {
        /// <summary>
        /// Used by block classes to update time since last security access and to calculate delay after DTC reset.
        /// </summary>
        ITimeMonitor SecurityTimeMonitor { get; }
    }
}
