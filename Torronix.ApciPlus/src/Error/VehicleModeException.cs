/*
 * Reports a vehicle mode value that could not be read, using a fixed message. One constructor
 * keeps the rejected results. The other wraps a cause and leaves NokResults null.
 */
namespace Torronix.ApciPlus.Error {
    using System;

    /// <summary>
    /// Exception thrown when the vehicle mode read value is unknown
    /// </summary>
    internal class VehicleModeException : Exception {
        internal VehicleModeException(Tea2Plus.Results.VehicleModeResults nokResults)
            : base(CreateMessage()) {
            NokResults = nokResults;
        }

        internal VehicleModeException(Exception inner)
            : base(CreateMessage(), inner) {
            // A null NokResults marks the wrapped-cause case, so check it before use.
            NokResults = null;
        }

        public Tea2Plus.Results.VehicleModeResults NokResults {
            get;
            private set;
        }

        private static string CreateMessage() {
            return "Vehicle mode value not known.";
        }
    }
}
