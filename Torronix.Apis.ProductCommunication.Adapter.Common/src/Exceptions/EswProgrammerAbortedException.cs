/*
 * Marks a programming run that was aborted, as a subtype of EswProgrammerException.
 */
using System;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions
{
    /// <summary>
    /// A handler that catches EswProgrammerException also catches this type, so a catch meant only
    /// for aborts must come before it.
    /// </summary>
    public class EswProgrammerAbortedException : EswProgrammerException
    {
        public EswProgrammerAbortedException()
        {
        }

        public EswProgrammerAbortedException(string message) : base(message)
        {
        }

        public EswProgrammerAbortedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
