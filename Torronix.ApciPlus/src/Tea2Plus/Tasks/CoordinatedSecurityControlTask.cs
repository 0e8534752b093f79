/*
 * Enters or leaves security access of a node through the security manager, so that users of the
 * same node share the access it has. The security data can be given after construction (e.g. by a
 * bridge from the task that fetched it), since it is used only when the task runs.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Security;
using Torronix.ApciPlus.Architecture.Tasks;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.CommunicationBroking;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.Securities;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class CoordinatedSecurityControlTask : Task
    {
        private readonly IDiagnosticServices appLayer;
        private readonly ushort ta;
        private readonly byte accessLevel;
        private readonly SecurityMode securityMode;
        private readonly IFingerprint fingerprint;
        private readonly IEnumerable<DataIdentifier> dids;

        public CoordinatedSecurityControlTask(ISecurityData securityData, IDiagnosticServices appLayer, ushort sa, ushort ta, TAType taType, bool suppressPositiveResponse,
                                              byte accessLevel, SecurityMode securityMode, IFingerprint fingerprint, IEnumerable<DataIdentifier> dids, int priority)
            : base(priority)
        {
            SecurityData = securityData;
            this.appLayer = appLayer;
            this.ta = ta;
            this.accessLevel = accessLevel;
            this.securityMode = securityMode;
            this.fingerprint = fingerprint;
            this.dids = dids;
            ProgressTracker = new BinaryProgressTracker();
        }

        public ISecurityData SecurityData { get; set; }

        public override void Execute()
        {
            if (IsDone())
            {
                return;
            }

            IConnection connection = CommunicationBroker.Instance.GetConnection(appLayer);
            ISecurity security = SecurityManager.Instance.NodeSecurities[connection][new Tea2PlusNode(new Tea2PlusNodeId(ta))];
            if (securityMode == SecurityMode.Enter)
            {
                security.Enter(SecurityData, accessLevel, fingerprint, dids);
            }
            else
            {
                security.Leave(SecurityData, accessLevel, fingerprint, dids);
            }

            Set(TaskState.Completed);
        }
    }
}
