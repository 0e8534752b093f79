/*
 * Thrown when a session cannot be entered because it is reserved; the message names the reserver.
 */
namespace Torronix.ApciPlus.Architecture.Services
{
    using System;

    public class SessionsReservedException : Exception
    {
        internal SessionsReservedException(object reserver)
            : base(string.Format("The session is reserved by {0}.", reserver))
        {
        }
    }
}
