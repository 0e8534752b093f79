/*
 * Reports that a job could not start because a session is still active on the connection.
 */
namespace Torronix.ApciPlus.Error {
    using System;
    using Torronix.ApciPlus.Architecture.Sessions;

    /// <summary>
    /// Exception thrown when a session that must be closed first is still active
    /// </summary>
    public class SessionActiveException : Exception {
        internal SessionActiveException(ISession session)
            : base(CreateMessage(session)) {
        }

        private static string CreateMessage(ISession session) {
            return string.Format("The session {0} is active.", session);
        }
    }
}
