using Newtonsoft.Json.Linq;
using Torronix.Apis.Domain.Parameters.Values;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces
{
    /// <summary>
    /// The state of a routine as its status callback reports it. While the routine runs, the
    /// callback reports the status byte of the product instead (0 to 255), so the states lie above it.
    /// </summary>
    public enum RoutineState
    {
        NotStarted = 0x100,
        Running,
        Finished,
        FinishedWithError,
        Aborted
    }

    /// <summary>
    /// The last result of a routine: the status byte it came with, and its value.
    /// </summary>
    public class RoutineResult
    {
        private readonly int statusByte;
        private readonly IValue value;

        public RoutineResult(int statusByte, IValue value)
        {
            this.statusByte = statusByte;
            this.value = value;
        }

        public static explicit operator int(RoutineResult result)
        {
            return result.statusByte;
        }

        public JObject ToJsonObject()
        {
            return value?.ToJsonObject();
        }
    }

    /// <summary>
    /// What the results of a routine have reported: their values as bit segments, one 0 or 1 each.
    /// </summary>
    public class RoutineOccurrences
    {
        public RoutineOccurrences(string bitSegments)
        {
            BitSegments = new RoutineBitSegments { Value = bitSegments };
        }

        public RoutineBitSegments BitSegments { get; }
    }

    public class RoutineBitSegments
    {
        public string Value { get; set; }
    }
}
