/*
 * Ends a recovery run that completed: the started nodes were restored, but the programming that
 * was asked for failed.
 */
namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.Exceptions
{
    using System;
    public class RestoreWithFailedProgrammingException : Exception
    {
        public RestoreWithFailedProgrammingException() : base("The nodes were restored after a failed programming.") { }
    }
}
