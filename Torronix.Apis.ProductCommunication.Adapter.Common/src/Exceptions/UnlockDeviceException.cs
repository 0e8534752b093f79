/*
 * Reports that a device could not be unlocked; it is marked Serializable, and the message and
 * cause go straight to Exception.
 */
using System;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions
{
    [Serializable]
    public class UnlockDeviceException : Exception
    {
        public UnlockDeviceException(string message) : base(message)
        {
        }

        public UnlockDeviceException(string message, Exception ex) : base(message, ex)
        {
        }
    }
}
