/*
 * Reports a routine whose implementation method, as the node states it, is not the one the test
 * definition calls for.
 */
namespace Torronix.ApciPlus.Error {
    using System;
    using Torronix.ApciPlus.Architecture.Results;
    using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;

    /// <summary>
    /// Exception thrown when a routine is implemented otherwise than the test expects
    /// </summary>
    public class RoutineImplementationMethodMismatchException : Exception {
        internal RoutineImplementationMethodMismatchException(RoutineControlType controlType, ushort routineIdentifier, RoutineImplementationMethod expected, RoutineImplementationMethod actual)
            : base(CreateMessage(controlType, routineIdentifier, expected, actual)) {
        }

        private static string CreateMessage(RoutineControlType controlType, ushort routineIdentifier, RoutineImplementationMethod expected, RoutineImplementationMethod actual) {
            return string.Format("Routine 0x{0:x4} ({1}) is implemented as {2}, expected {3}.", routineIdentifier, controlType, actual, expected);
        }
    }
}
