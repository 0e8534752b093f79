/*
 * Base error for programming failures, which EswProgrammerAbortedException extends; each
 * constructor forwards to the matching Exception constructor.
 */
using System;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions
{
    public class EswProgrammerException : Exception
    {
        /// <summary>
        /// Exception then supplies its default message.
        /// </summary>
        public EswProgrammerException()
        {
        }

        public EswProgrammerException(string message) : base(message)
        {
        }

        public EswProgrammerException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
