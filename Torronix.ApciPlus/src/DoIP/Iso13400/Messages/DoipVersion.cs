namespace Torronix.ApciPlus.DoIP.Iso13400.Messages
{
    /// <summary>
    /// The version of the DoIP ISO 13400-2 running on the entity.
    /// </summary>
    public enum DoipVersion : byte
    {
        /// <summary>
        /// Iso13400_2_2012 version.
        /// </summary>
        Iso13400_2_2012 = 0x02,

        /// <summary>
        /// Requested active version, to be resolved when answer arrives.
        /// </summary>
        VehicleIdentificationRequestDefault = 0xFF,
    }
}
