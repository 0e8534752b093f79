/*
 * Transient error raised when programming nodes fails, carrying the message and the wrapped inner
 * cause.
 */
namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.Exceptions 
{
    using Activity.Exceptions;
    using System;
    public class ProgramNodesException : TransientException
    {
        public ProgramNodesException(string message, Exception innerException) : base(message, innerException) { }
    }
}
