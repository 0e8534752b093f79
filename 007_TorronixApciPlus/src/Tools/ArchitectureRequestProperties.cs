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
        Try500KFirst
    }
}
