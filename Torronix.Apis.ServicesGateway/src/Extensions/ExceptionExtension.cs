using System;

namespace Torronix.Apis.ServicesGateway.Extensions
{
    /// <summary>
    /// The exception extension
    /// </summary>
    public static class ExceptionExtension
    {
        /// <summary>
        /// Gets the root inner exception 
        /// </summary>
        /// <param name="exception">The exception</param>
        /// <returns>The inner exception</returns>
        public static Exception GetRootException(this Exception exception)
        {
            // Starts from the exception itself, so one with no inner exception is returned as is;
            // a null argument throws NullReferenceException.
            var innerException = exception;
            while (innerException.InnerException != null)
            {
                innerException = innerException.InnerException;
            }

            return innerException;
        }
    }
}
