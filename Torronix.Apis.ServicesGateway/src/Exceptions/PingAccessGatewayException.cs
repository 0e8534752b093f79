/*
 * Declares an exception type with no members of its own; its message and cause are kept only in
 * the base Exception that its constructors forward to.
 */
using System;

namespace Torronix.Apis.ServicesGateway.Exceptions
{
    /// <summary>
    /// Declaring just these two constructors removes the implicit parameterless one, so every
    /// instance needs a message.
    /// </summary>
    public class PingAccessGatewayException : Exception
    {
        #region [ctor]
        
        /// <summary>
        /// Initializes a new instance of the PingAccessGatewayException class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        public PingAccessGatewayException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the PingAccessGatewayException class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">The inner exception.</param>
        public PingAccessGatewayException(string message, Exception innerException) : base(message, innerException) { }

        #endregion     

    }
}
