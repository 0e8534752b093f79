namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces
{
    /// <summary>
    /// The result of a routine as the values of its output, in the order the output holds them.
    /// </summary>
    /// <typeparam name="T">The type of the values.</typeparam>
    public class RoutineOutput<T>
    {
        public RoutineOutput(T[] data)
        {
            Data = data;
        }

        /// <summary>
        /// Gets the values, a <typeparamref name="T"/> array.
        /// </summary>
        public dynamic Data { get; }
    }
}
