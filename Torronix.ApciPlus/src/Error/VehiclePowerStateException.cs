/*
 * Reports an unknown vehicle power state with a fixed message, and always wraps the exception that
 * caused it.
 */
using System;

namespace Torronix.ApciPlus.Error {
    /// <summary>
    /// Exception thrown when the vehicle power state is unknown
    /// </summary>
    internal class VehiclePowerStateException : Exception {
        internal VehiclePowerStateException(Exception inner)
            : base(CreateMessage(), inner) {
        }

        private static string CreateMessage() {
            return "Vehicle power state value not known.";
        }
    }
}
