namespace Torronix.ApciPlus.Tea2Plus.Entities
{
    /// <summary>
    /// Vehicle mode values.
    /// </summary>
    public enum VehicleModeValue : int
    {
        /// <summary>
        /// Vehicle is totally asleep.
        /// </summary>
        Hibernate    = 0,

        /// <summary>
        /// Vehicle is parked.
        /// </summary>
        Parked       = 1,

        /// <summary>
        /// Vehicle has started to wake up.
        /// </summary>
        Living       = 2,

        /// <summary>
        /// Vehicle is partially awake, accessory power is available.
        /// </summary>
        Accessory    = 3,
        
        /// <summary>
        /// Vehicle is about to run.
        /// </summary>
        PreRunning   = 4,
        
        /// <summary>
        /// Vehicle is starting.
        /// </summary>
        Cranking     = 5,

        /// <summary>
        /// Vehicle is running.
        /// </summary>
        Running      = 6,

        /// <summary>
        /// Error
        /// </summary>
        Error        = 14,

        /// <summary>
        /// Not available
        /// </summary>
        NotAvailable = 15
    }
}
