using System;
using System.Runtime.InteropServices;

namespace Torronix.ApciPlus.Architecture
{
    /// <summary>
    /// Used to choose what types of vehicle modes that the node should be checking for
    /// </summary>
    [Flags]
    public enum VehicleModeFlag
    {
        /// <summary>
        /// State when the ECU is powered on and able to communicate,including bootloaders
        /// </summary>
        Living = 0x01,
        /// <summary>
        /// State when the ECU is powered on and able to communicate and running normal application software.
        /// </summary>
        Running = 0x02,
        /// <summary>
        /// State when the combustion engine is not running, but where the electrical power generation shall is still allowed. 
        /// </summary>
        PreRunning = 0x04,
        /// <summary>
        /// State when the key switch is on but engine is not cranking. 
        /// </summary>
        Accessory = 0x08,
        /// <summary>
        /// State when the vehicle is parked.
        /// </summary>
        Parking = 0x10,
        /// <summary>
        /// State when the ECU is powered, and in the process to start an engine. 
        /// </summary>
        Cranking = 0x20,
    }
}
