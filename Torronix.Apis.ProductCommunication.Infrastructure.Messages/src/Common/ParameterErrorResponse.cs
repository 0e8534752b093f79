using System;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
    /// <summary>
    /// Response that indicates that a response has an error attached to it
    /// </summary>
    public sealed class ParameterErrorResponse : ResponseBase
    {
        /// <summary>
        /// Gets the error code.
        /// </summary>
        /// <value>
        /// The error code.
        /// </value>
        public string ErrorCode { get; }

        /// <summary>
        /// Gets the error.
        /// </summary>
        /// <value>
        /// The error.
        /// </value>
        public Exception ParameterError { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterErrorResponse"/> class.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        public ParameterErrorResponse(string errorCode)
        {
            // ParameterError stays null when this constructor is used, and ToString then prints an
            // empty error.
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterErrorResponse"/> class.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <param name="error">The error.</param>
        public ParameterErrorResponse(string errorCode, Exception error)
        {
            // Pairs the error code with the exception that caused it.
            ErrorCode = errorCode;
            ParameterError = error;
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Example: code "E1" with no exception gives "ErrorCode: E1 Error: ".
            return $"ErrorCode: {ErrorCode} Error: {ParameterError}";
        }
    }
}
