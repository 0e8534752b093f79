namespace Torronix.ApciPlus.Rp1210
{
    /// <summary>
    /// RP1210 defined Baudrates.
    /// </summary>
    public enum Baudrate
    {
        /// <summary>
        /// Indicates 9600 bits/second
        /// </summary>
        Rp1210Baud9600,

        /// <summary>
        /// Indicates 19200 bits/second
        /// </summary>
        Rp1210Baud19200,

        /// <summary>
        /// Indicates 38400 bits/second
        /// </summary>
        Rp1210Baud38400,

        /// <summary>
        /// Indicates 57600 bits/second
        /// </summary>
        Rp1210Baud57600,

        /// <summary>
        /// Indicates 125000 bits/second
        /// </summary>
        Rp1210Baud125K,

        /// <summary>
        /// Indicates 250000 bits/second
        /// </summary>
        Rp1210Baud250K,

        /// <summary>
        /// Indicates 500000 bits/second
        /// </summary>
        Rp1210Baud500K,

        /// <summary>
        /// Indicates 1000000 bits/second
        /// </summary>
        Rp1210Baud1000K
    }	

    /// <summary>
    /// Values 5 and 4 are fixed numbers and do not follow the Baudrate member order.
    /// </summary>
    public enum BaudrateNotInRp1210
    {
        Baud14400 = 5,
        Baud115200 = 4
    }

    /// <summary>
    /// Sets whether the baud change is immediate or sent after a message first.
    /// </summary>
    public enum BaudrateChangeOccation
    {
        ChangeBaudNow,
        MsgFirstChangeBaud
    };

}
