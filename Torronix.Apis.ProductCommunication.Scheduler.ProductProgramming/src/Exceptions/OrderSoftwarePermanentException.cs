/*
 * Permanent counterpart of OrderSoftwareException, with the same constructor but derived from
 * PermanentException instead of TransientException.
 */
namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.Exceptions
{
    using Activity.Exceptions;
    using System;
    public class OrderSoftwarePermanentException : PermanentException
    {
        public OrderSoftwarePermanentException(string message, Exception innerException) : base(message, innerException) { }
    }
}
