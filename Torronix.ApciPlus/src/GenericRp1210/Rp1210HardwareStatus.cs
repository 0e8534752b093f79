using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Logging;


namespace Torronix.ApciPlus.GenericRp1210
{
    /// <summary>
    /// Container for hardware status bytes read from an RP1210 device.
    /// </summary>
    class Rp1210HardwareStatus : Rp1210HardwareStatusBase, IRp1210HardwareStatus, IHardwareStatus
    {
        #region Construction

        /// <summary>
        /// Constructs a container for status bytes from an RP1210 device from the given details.
        /// </summary>
        /// <param name="data">
        /// the data bytes providing the status values.
        /// </param>
        internal Rp1210HardwareStatus(byte[] data)
            : base(data)
        {
        }
        #endregion
    }
}
