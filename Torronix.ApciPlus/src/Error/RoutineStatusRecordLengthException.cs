/*
 * Reports a routine status record whose length differs from the one expected.
 */
namespace Torronix.ApciPlus.Error {
    using System;
    using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;

    /// <summary>
    /// Exception thrown when a routine status record has the wrong length
    /// </summary>
    public class RoutineStatusRecordLengthException : Exception {
        internal RoutineStatusRecordLengthException(RoutineControlType controlType, ushort routineIdentifier, ushort expectedLength, ushort actualLength)
            : base(CreateMessage(controlType, routineIdentifier, expectedLength, actualLength)) {
        }

        private static string CreateMessage(RoutineControlType controlType, ushort routineIdentifier, ushort expectedLength, ushort actualLength) {
            return string.Format("Routine 0x{0:x4} ({1}) returned a status record of {2} bytes, expected {3}.", routineIdentifier, controlType, actualLength, expectedLength);
        }
    }
}
