/*
 * Reports that a connection to an adapter could not be made. The wrapped form keeps the driver's
 * exception as the inner exception and repeats its message.
 */
namespace Torronix.ApciPlus.Error {
    using System;

    /// <summary>
    /// Exception thrown when connecting to an adapter fails
    /// </summary>
    public class ConnectException : Exception {
        internal ConnectException(string message)
            : base(message) {
        }

        internal ConnectException(Exception innerException)
            : base(string.Format("Connect failed: {0}", innerException.Message), innerException) {
        }
    }
}
