/*
 * Defines an exception type for invalid chassis identifiers, with constructors that forward to
 * System.Exception.
 */
using System;

namespace Torronix.Apis.Domain.Products
{
    public class InvalidChassisIdException : Exception
    {
        public InvalidChassisIdException()
        {
        }

        public InvalidChassisIdException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Wraps a lower-level failure, keeping it as InnerException for callers.
        /// </summary>
        public InvalidChassisIdException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
