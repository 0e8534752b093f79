/*
 * Error for a failed DTC precondition check before programming; it derives from plain Exception,
 * so it is marked neither transient nor permanent.
 */
namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.Exceptions
{
    using System;
    public class DtcPreconditionCheckFailedException : Exception
    {
        public DtcPreconditionCheckFailedException(string message) : base(message) { }
    }
}
