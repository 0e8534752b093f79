/*
 * Error for failed programming reporting; it derives from plain Exception, outside both the
 * transient and permanent classes.
 */
namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.Exceptions
{
    using System;
    public class ReportProgrammingException : Exception
    {
        public ReportProgrammingException(string message, Exception innerException) : base(message, innerException) { }
    }
}
