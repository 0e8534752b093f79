using System;

namespace Torronix.Apis.VciService.Exceptions
{
    /// <summary>
    /// Represents errors that occur during inquiry.
    /// </summary>
    /// <seealso cref="System.Exception" />
    [Serializable]
    public class DeviceInquirerException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceInquirerException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public DeviceInquirerException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceInquirerException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="ex">The ex.</param>
        public DeviceInquirerException(string message, Exception ex)
            : base(message, ex)
        {
        }
    }
}
