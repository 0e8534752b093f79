/*
 * Error for a failed DTC postcondition check after programming; it derives from plain Exception,
 * so it is marked neither transient nor permanent.
 */
namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.Exceptions
{
    using System;
    public class DtcPostconditionCheckFailedException : Exception
    {
        public DtcPostconditionCheckFailedException(string message) : base(message) { }
    }
}
