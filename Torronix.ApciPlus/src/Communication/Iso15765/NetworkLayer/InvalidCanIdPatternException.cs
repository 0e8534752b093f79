using System;

namespace Torronix.ApciPlus.Communication.Iso15765.NetworkLayer
{
    /// <summary>
    /// A CAN identifier pattern has bits set that the address format does not allow.
    /// </summary>
    public class InvalidCanIdPatternException : ArgumentException
    {
        public InvalidCanIdPatternException(string message)
            : base(message)
        {
        }
    }
}
