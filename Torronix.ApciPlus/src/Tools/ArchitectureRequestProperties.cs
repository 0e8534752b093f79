using Torronix.ApciPlus.Architecture;

namespace Torronix.ApciPlus.Tools
{
    /// <summary>
    /// Request properties.
    /// </summary>
    public enum ArchitectureRequestProperties
    {
        /// <summary>
        /// No special handling.
        /// </summary>
        DoNothing,

        /// <summary>
        /// Try 250K first.
        /// </summary>
        Try250KFirst,

        /// <summary>
        /// Try 500K first.
        /// </summary>
        Try500KFirst,

        /// <summary>
        /// Try 500K first, and take J1939 and J1587 only when the engine control unit is heard on
        /// them (J1939 source address 0, J1587 MID 128).
        /// </summary>
        EngineCheck
    }
}
