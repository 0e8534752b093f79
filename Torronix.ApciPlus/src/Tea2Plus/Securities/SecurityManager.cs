/*
 * Process-wide owner of node security state, kept as a collection of per-node securities for each
 * connection. The static constructor builds the single instance, whose constructor creates the
 * security time monitor and hands it to NodeSecurityTarget before any target exists. Securities
 * are created on demand through CreateSecurity. They are reset when a node, or every node on a
 * connection, leaves the extended session.
 */
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Security;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Utilities;
using Connection = Torronix.ApciPlus.Communication.Connection;
using Security = Torronix.ApciPlus.Architecture.Security.Security;
using SessionTarget = Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer.SessionTarget;

namespace Torronix.ApciPlus.Tea2Plus.Securities
{
    internal class SecurityManager : ISecurityManager, IMonitorable
    {
        private readonly SecurityCollection<IConnection, INode> nodeSecurities;

        public static SecurityManager Instance { get; private set; }

        static SecurityManager()
        {
            Instance = new SecurityManager();
        }

        private SecurityManager()
        {
            this.Monitor = new TimeMonitor(0, 0, "Security management");
            // Must precede creating the collection so the first NodeSecurityTarget finds the
            // monitor and reserves its indexes.
            NodeSecurityTarget.Monitor = this.Monitor;
            this.nodeSecurities = new SecurityCollection<IConnection, INode>(this.CreateSecurity);
        }

        public void LeaveExtendedSession(IConnection connection, SessionTarget sessionTarget)
        {
            var aConnection = connection;
            if (aConnection == null)
            {
                return;
            }

            // Leaving functionally concerns all nodes, so every security on the connection is
            // reset.
            if (sessionTarget.TargetType == TAType.Functional)
            {
                this.ResetAllNodeSecurities(aConnection);
                return;
            }

            // Rebuilds a node from the target address to look up its security; the null checks
            // skip the reset when either lookup returns null.
            var nodeId = new Tea2PlusNodeId(sessionTarget.TargetAddress);
            var security = this.NodeSecurities[aConnection];
            if (security != null)
            {
                var nodeSecurity = security[new Tea2PlusNode(nodeId)];
                if (nodeSecurity != null)
                {
                    nodeSecurity.ResetSecurity();
                }
            }
        }

        public ITimeMonitor Monitor { get; private set; }

        ISecurityCollection<IConnection, INode> ISecurityManager.NodeSecurities
        {
            get { return this.NodeSecurities; }
        }

        public SecurityCollection<IConnection, INode> NodeSecurities
        {
            get { return this.nodeSecurities; }
        }

        public void ResetAllNodeSecurities(IConnection connection)
        {
            // Each entry is cast to Security, the type CreateSecurity produces.
            foreach (Security security in this.NodeSecurities[connection])
            {
                security.ResetSecurity();
            }
        }

        private Security CreateSecurity(IReservable parent, IConnection conn, INode node)
        {
            // Every security targets its node using the connection's tester address and priority
            // 0. Closing the connection disposes that connection's securities through
            // NotifyClosed.
            var connection = conn as Connection;
            Security security = new Security(parent,
                                              new NodeSecurityTarget(ConnectionToAddress<TesterAddress>.Instance.Get(connection),
                                                                     connection, (Tea2PlusNodeId)node.Id,
                                                                     (Tea2PlusNode)node, 0));
            connection.Closed += this.NotifyClosed;
            return security;
        }

        private void NotifyClosed(IConnection connection)
        {
            this.nodeSecurities.Dispose(connection);
        }
    }
}
