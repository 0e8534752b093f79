/*
 * Reports a routine (UDS RoutineControl) whose result value is not one of the accepted ones.
 * ControlType tells whether starting, stopping or requesting the results gave it, and ActualValue
 * is the value the node returned.
 */
namespace Torronix.ApciPlus.Error {
    using System;
    using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;

    /// <summary>
    /// Exception thrown when a routine returns an unexpected result value
    /// </summary>
    public class RoutineResultException : Exception {
        internal RoutineResultException(RoutineControlType controlType, byte actualValue, string message)
            : base(message) {
            ControlType = controlType;
            ActualValue = actualValue;
        }

        public RoutineControlType ControlType {
            get;
            private set;
        }

        public byte ActualValue {
            get;
            private set;
        }
    }
}
