using System;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Exceptions
{
    /// <summary>
    /// An exception to be thrown when a parameter read twice gives two different values.
    /// </summary>
    public class MismatchException : Exception
    {
        public MismatchException(string message) : base(message)
        {
        }
    }
}
