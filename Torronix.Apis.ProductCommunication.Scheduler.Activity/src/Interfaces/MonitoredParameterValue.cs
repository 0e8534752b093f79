using Torronix.Apis.Domain.Parameters.Values;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces
{
    /// <summary>
    /// One value of a parameter monitored while a routine runs.
    /// </summary>
    public class MonitoredParameterValue
    {
        public MonitoredParameterValue(string code, IValue value)
        {
            Code = code;
            Value = value;
        }

        /// <summary>
        /// Gets the parameter code.
        /// </summary>
        public string Code { get; }

        /// <summary>
        /// Gets the value read; null when the reading failed.
        /// </summary>
        public IValue Value { get; }
    }
}
