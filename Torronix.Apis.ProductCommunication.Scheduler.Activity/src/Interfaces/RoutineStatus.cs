using System.Collections.Generic;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces
{
    /// <summary>
    /// What a routine reported last: its status code, its input and output as numbers, and the
    /// elements of its last output.
    /// </summary>
    public class RoutineStatus
    {
        public RoutineStatus(int responseCode, int input, int output, IReadOnlyDictionary<string, RoutineOutputValue> outputs)
        {
            ResponseCode = responseCode;
            Input = input;
            Output = output;
            Outputs = outputs;
        }

        /// <summary>
        /// Gets the status code the product reported for the routine; 0 while it runs or has run
        /// as asked, any other value tells why not.
        /// </summary>
        public int ResponseCode { get; }

        /// <summary>
        /// Gets the first number of the routine input; 0 when the routine takes none.
        /// </summary>
        public int Input { get; }

        /// <summary>
        /// Gets the first number of the last routine output; 0 before the routine gave one.
        /// </summary>
        public int Output { get; }

        /// <summary>
        /// Gets the elements of the last routine output by name.
        /// </summary>
        public IReadOnlyDictionary<string, RoutineOutputValue> Outputs { get; }
    }
}
