namespace Torronix.ApciPlus.Communication
{
    /// <summary>
    /// Hardware status that reports whether the vehicle has power.
    /// </summary>
    public interface IHardwareStatusVehiclePower
    {
        /// <summary>
        /// Gets a value indicating whether [vehicle power].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [vehicle power]; otherwise, <c>false</c>.
        /// </value>
        bool VehiclePower { get; }

    }
}
