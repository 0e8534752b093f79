namespace Torronix.ApciPlus.Serialization
{
    using System;

    /// <summary>
    /// Platform enumeration
    /// </summary>
    /// <remarks>
    /// Runtime data type : Serializable
    /// </remarks>
    [Serializable]
    public enum Platform
    {
        /// <summary>
        /// Platform Tea2 (Tea2 Architecture).
        /// </summary>
        Tea2,

        /// <summary>
        /// Platform Tea2Plus (Tea2Plus Architecture).
        /// </summary>
        Tea2Plus,

    }
}
