using Torronix.ApciPlus.GenericRp1210;

namespace Torronix.ApciPlus.Communication
{
    /// <summary>
    /// RP1210 hardware status that also reports the key state.
    /// </summary>
    public interface IHardwareStatusWithKeyOn :  IRp1210HardwareStatus
    {
        /// <summary>
        /// Get the key status.
        /// </summary>
        bool IsKeyOn { get; }

    }

}
