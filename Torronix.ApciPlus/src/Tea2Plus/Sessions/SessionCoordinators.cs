/*
 * One session coordinator per connection, created the first time the connection is asked for.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Sessions;
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.Tea2Plus.Sessions
{
    internal sealed class SessionCoordinators : ISessionCoordinators
    {
        private readonly object syncObject = new object();
        /// <summary>
        /// Keyed by the connection's own equality, so equal connections share one coordinator.
        /// </summary>
        private readonly Dictionary<IConnection, SessionCoordinator> coordinators = new Dictionary<IConnection, SessionCoordinator>();
        private readonly CreateSessionDelegate createSession;

        public SessionCoordinators(CreateSessionDelegate createSession)
        {
            this.createSession = createSession;
        }

        public SessionCoordinator this[IConnection key]
        {
            get
            {
                // A null connection yields null without creating a coordinator.
                if (key == null)
                {
                    return null;
                }

                lock (syncObject)
                {
                    SessionCoordinator coordinator;
                    // The lookup and the insert sit under one lock, so concurrent first requests
                    // for a connection get the same coordinator.
                    if (!coordinators.TryGetValue(key, out coordinator))
                    {
                        coordinator = new SessionCoordinator(key, createSession);
                        coordinators.Add(key, coordinator);
                    }

                    return coordinator;
                }
            }
        }

        ISessionCoordinator ISessionCoordinators.this[IConnection key] => this[key];

        /// <summary>
        /// Forgets the coordinator of a connection that is closed.
        /// </summary>
        public void Dispose(IConnection connection)
        {
            SessionCoordinator coordinator;
            lock (syncObject)
            {
                // A null or unknown connection is ignored.
                if (connection == null || !coordinators.TryGetValue(connection, out coordinator))
                {
                    return;
                }

                coordinators.Remove(connection);
            }

            // The coordinator is removed under the lock but disposed after it is released. This
            // way, stopping its pump and disposing its sessions does not block other lookups.
            coordinator.Dispose();
        }
    }
}
