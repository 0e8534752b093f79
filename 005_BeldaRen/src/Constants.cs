namespace BeldaRen
{
    /// <summary>
    /// Fixed values shared by the pages.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// How the chassis ids read from the vehicle's control units relate to each other.
        /// </summary>
        public enum ChassisIdDiversion
        {
            NodesMatched,
            Blank_EcuAndDifferentChassisId
        }
    }
}
