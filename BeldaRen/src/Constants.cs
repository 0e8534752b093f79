namespace BeldaRen
{
    /// <summary>
    /// Fixed values shared by the pages.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Path of the guided-diagnostics author data; the caller appends the token.
        /// </summary>
        public const string gdauthor = "oem/get-gdauthor/";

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
