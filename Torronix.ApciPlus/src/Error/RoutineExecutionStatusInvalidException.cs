/*
 * Reports a routine status record whose execution status byte is not in the test's list of valid
 * statuses.
 */
namespace Torronix.ApciPlus.Error {
    using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;

    /// <summary>
    /// Exception thrown when a routine reports an execution status that is not valid for the test
    /// </summary>
    public class RoutineExecutionStatusInvalidException : RoutineResultException {
        internal RoutineExecutionStatusInvalidException(RoutineControlType controlType, ushort routineIdentifier, byte executionStatus)
            : base(controlType, executionStatus, CreateMessage(controlType, routineIdentifier, executionStatus)) {
        }

        private static string CreateMessage(RoutineControlType controlType, ushort routineIdentifier, byte executionStatus) {
            return string.Format("Routine 0x{0:x4} ({1}) returned invalid execution status 0x{2:x2}.", routineIdentifier, controlType, executionStatus);
        }
    }
}
