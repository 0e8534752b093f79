/*
 * Thrown when a session is to be reserved while another reserver holds it.
 */
namespace Torronix.ApciPlus.Architecture.Services
{
    using System;
    using Torronix.ApciPlus.Architecture.Sessions;

    public class SessionAlreadyReservedException : Exception
    {
        internal SessionAlreadyReservedException(ISession session)
            : base(string.Format("Session {0} is already reserved.", session))
        {
        }
    }
}
