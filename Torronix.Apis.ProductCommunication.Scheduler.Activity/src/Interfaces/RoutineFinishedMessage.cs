namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces
{
    /// <summary>
    /// Tells how a routine ended: with its last result, or with the error that ended it.
    /// </summary>
    public class RoutineFinishedMessage
    {
        public RoutineFinishedMessage(RoutineOutput<uint> result, string error)
        {
            Result = result;
            Error = error;
        }

        /// <summary>
        /// Gets whether the routine reported a result.
        /// </summary>
        public bool HasResult => Result != null;

        /// <summary>
        /// Gets the last result of the routine; null when it reported none.
        /// </summary>
        public RoutineOutput<uint> Result { get; }

        /// <summary>
        /// Gets the message of the error that ended the routine; null when it ended normally.
        /// </summary>
        public string Error { get; }
    }
}
