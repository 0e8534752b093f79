/*
 * Reports a routine response that carried no status record.
 */
namespace Torronix.ApciPlus.Error {
    using System;
    using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;

    /// <summary>
    /// Exception thrown when a routine response has no status record
    /// </summary>
    public class RoutineStatusRecordNullException : Exception {
        internal RoutineStatusRecordNullException(RoutineControlType controlType, ushort routineIdentifier)
            : base(CreateMessage(controlType, routineIdentifier)) {
        }

        private static string CreateMessage(RoutineControlType controlType, ushort routineIdentifier) {
            return string.Format("Routine 0x{0:x4} ({1}) returned no status record.", routineIdentifier, controlType);
        }
    }
}
