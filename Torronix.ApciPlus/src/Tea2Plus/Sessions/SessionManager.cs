/*
 * Process-wide manager that owns one session coordinator per connection and keeps session state in
 * step with security state. The static constructor builds the single instance, whose constructor
 * creates the session time monitor and hands it to SessionTarget before any session exists. When a
 * node or a whole connection leaves the extended session, security is reset through
 * SecurityManager and then the session counters are cleared. Coordinators create sessions on
 * demand through CreateSession.
 */
using System;
using System.Linq;
using Torronix.ApciPlus.Architecture.Sessions;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.Securities;
using Torronix.ApciPlus.Utilities;
using Connection = Torronix.ApciPlus.Communication.Connection;
using INode = Torronix.ApciPlus.Architecture.Entities.INode;
using INodeId = Torronix.ApciPlus.Architecture.Entities.INodeId;
using ISession = Torronix.ApciPlus.Architecture.Sessions.ISession;
using Session = Torronix.ApciPlus.Architecture.Sessions.Session;
using Iso15765SessionTarget = Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer.SessionTarget;

namespace Torronix.ApciPlus.Tea2Plus.Sessions
{
    internal class SessionManager : ISessionManager, IMonitorable, ISecurityMonitorable
    {
        private readonly SessionCoordinators sessionCoordinators;

        private readonly object syncObject = new object();

        public static SessionManager Instance { get; private set; }

        static SessionManager()
        {
            Instance = new SessionManager();
        }

        private SessionManager()
        {
            this.Monitor = new TimeMonitor(0, 0, "Session management");
            // Must run before SessionCoordinators is built, because SessionTarget reserves its
            // monitor indexes only if a monitor is present when the first target is constructed.
            SessionTarget.Monitor = this.Monitor as TimeMonitor;
            this.sessionCoordinators = new SessionCoordinators(this.CreateSession);
        }

        public void LeavingExtendedSession(IConnection connection, Iso15765SessionTarget target)
        {
            // Security is reset before the null checks, so it happens even when no coordinator is
            // found; SecurityManager itself returns on a null connection.
            SecurityManager.Instance.LeaveExtendedSession(connection, target);

            var aConnection = connection;
            if (aConnection == null)
            {
                return;
            }

            var sessionCoordinator = this.SessionCoordinators[aConnection];
            if (sessionCoordinator == null)
            {
                return;
            }

            // Leaving functionally affects every node, so all counters on the connection are
            // cleared and the physical bookkeeping is skipped.
            if (target.TargetType == TAType.Functional)
            {
                sessionCoordinator.ClearAllCounters();
                return;
            }

            // Finds the node session whose physical address equals the target address.
            // SingleOrDefault throws if two sessions match. A missing session only skips the
            // counter reset, and LeavingPhysicalSession still runs.
            var session = sessionCoordinator.NodeSessions.SingleOrDefault(s => ((Tea2PlusNodeId)s.NodeId).PhysicalAddress.Equals(target.TargetAddress)) as Session;
            if (session != null)
            {
                session.ClearCounter();
            }

            sessionCoordinator.LeavingPhysicalSession();
        }

        public ITimeMonitor SecurityTimeMonitor
        {
            get { return SecurityManager.Instance.Monitor; }
        }

        ISessionCoordinators ISessionManager.SessionCoordinators
        {
            get { return this.SessionCoordinators; }
        }
        public SessionCoordinators SessionCoordinators { get { return this.sessionCoordinators; } }

        private void Reserve(Connection connection)
        {
            this.sessionCoordinators[connection].Reserve(this);
        }

        private void UnReserve(Connection connection)
        {
            this.sessionCoordinators[connection].Unreserve(this);
        }

        public void ResetAllNodes(IConnection connection, ECUResetSubfunction resetType, Boolean forceReset)
        {
            this.SessionCoordinators[connection].ResetAll(resetType, forceReset);
        }

        private Session CreateSession(IFunctionalSessionCordinatable parent, IConnection connection, INodeId nodeId)
        {
            // Each session targets one node physically. Hooking the connection's Closed event
            // disposes that connection's coordinators when it closes.
            Session session = new Session(parent, new NodeSessionTarget(connection, (ITea2PlusNodeId)nodeId), nodeId);
            connection.Closed += this.NotifyClosed;
            return session;
        }

        private void NotifyClosed(IConnection connection)
        {
            this.sessionCoordinators.Dispose(connection as Connection);
        }

        public ITimeMonitor Monitor { get; private set; }
    }
}
