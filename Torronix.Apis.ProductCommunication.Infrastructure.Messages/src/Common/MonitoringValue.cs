using System;
using Torronix.Apis.Domain.Parameters.Values;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
    /// <summary>
    /// A monitored value of a parameter, or the error that occurred while monitoring it.
    /// </summary>
    public class MonitoringValue
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MonitoringValue"/> class with a value.
        /// </summary>
        /// <param name="value">The monitored value.</param>
        public MonitoringValue(IValue value)
        {
            // Only Value is set here, so Error stays null and marks this instance as a successful
            // reading.
            Value = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MonitoringValue"/> class with an error.
        /// </summary>
        /// <param name="exception">The error.</param>
        public MonitoringValue(Exception exception)
        {
            // Only Error is set here, so Value stays null for a failed reading.
            Error = exception;
        }

        /// <summary>
        /// Gets or sets the monitored value.
        /// </summary>
        public IValue Value { get; set; }

        /// <summary>
        /// Gets or sets the error.
        /// </summary>
        public Exception Error { get; set; }
    }
}
