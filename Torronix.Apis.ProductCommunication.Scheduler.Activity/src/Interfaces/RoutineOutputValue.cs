namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces
{
    /// <summary>
    /// One element of a routine output: its name and the code the product gave for it.
    /// </summary>
    public class RoutineOutputValue
    {
        public RoutineOutputValue(string name, int responseCode)
        {
            Name = name;
            ResponseCode = responseCode;
        }

        /// <summary>
        /// Gets the name of the element; the routine code when the output has no named elements.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the first number of the element.
        /// </summary>
        public int ResponseCode { get; }
    }
}
