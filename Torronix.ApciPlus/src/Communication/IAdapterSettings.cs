namespace Torronix.ApciPlus.Communication
{
    /// <summary>
    /// Adapter settings for a connection. A null Channel means no channel is used. ForceEolOff
    /// switches EOL off during connection setup instead of leaving it as it is.
    /// </summary>
    public interface IAdapterSettings : ISettings
    {
        /// <summary>
        /// Get or set the bus speed in bits per second (bits/s)
        /// </summary>
        uint BusSpeed { get; set; }

        /// <summary>
        /// Get or set force EOL off flag.
        /// </summary>
        /// <returns>
        /// If EOL should not be switched on (false), or if EOL should be forcefully swithed off during connectiond etup (true).
        /// </returns>
        bool ForceEolOff { get; set; }

        /// <summary>
        /// Get or set the channel to be used when connecting to the network.
        /// If no channel is used, null is returned.
        /// </summary>
        int? Channel { get; set; }
    }
}
