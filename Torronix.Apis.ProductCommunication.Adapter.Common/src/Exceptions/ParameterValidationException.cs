using System;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions
{
    /// <summary>
    /// Carries the code of the parameter that failed validation, so a caller can tell which value
    /// was rejected.
    /// </summary>
    public class ParameterValidationException : Exception
    {
        /// <summary>
        /// Gets the parameter code
        /// </summary>
        public string ParameterCode { get; }

        /// <summary>
        /// Validation exception
        /// </summary>
        /// <param name="parameterCode">The parameter code</param>
        /// <param name="message">The message</param>
        public ParameterValidationException(string parameterCode, string message) : base(message)
        {
            this.ParameterCode = parameterCode;
        }

        /// <summary>
        /// Validation exception
        /// </summary>
        /// <param name="parameterCode">The parameter code</param>
        /// <param name="message">The message</param>
        /// <param name="ex">The inner exception</param>
        public ParameterValidationException(string parameterCode, string message, Exception ex) : base(message, ex)
        {
            this.ParameterCode = parameterCode;
        }
    }
}
