/*
 * Thrown when a session is entered or left while automatic session handling is turned off.
 */
namespace Torronix.ApciPlus.Architecture.Services
{
    using System;

    public class AutomaticSessionHandlingOffException : Exception
    {
        internal AutomaticSessionHandlingOffException(string message)
            : base(message)
        {
        }
    }
}
