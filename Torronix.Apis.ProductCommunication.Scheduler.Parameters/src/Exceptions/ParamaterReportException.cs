/*
 * Signals a problem with a parameter report, carrying a message and optionally its cause.
 */
using System;

namespace Torronix.Apis.ProductCommunication.Scheduler.Parameters.Exceptions
{
    [Serializable]
    public class ParamaterReportException : Exception
    {
        public ParamaterReportException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// The cause becomes InnerException.
        /// </summary>
        public ParamaterReportException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

    }
}
