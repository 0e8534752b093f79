/*
 * Transient error from the order software step, passing its message and inner cause straight to
 * TransientException.
 */
namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.Exceptions
{
    using Activity.Exceptions;
    using System;
    public class OrderSoftwareException : TransientException
    {
       public OrderSoftwareException(string message, Exception innerException) : base(message, innerException) { }
    }
}
