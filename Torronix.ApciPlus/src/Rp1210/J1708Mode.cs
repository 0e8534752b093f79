using Torronix.ApciPlus.Rp1210;

namespace Torronix.ApciPlus.Rp1210
{
    /// <summary>
    /// Defines J1708 modes. 
    /// </summary>
    public enum J1708Mode
    {
        /// <summary>
        /// Raw passes all J1708 traffic; Converted filters fragmented messages.
        /// </summary>
        Raw,
        Converted
    }
}
