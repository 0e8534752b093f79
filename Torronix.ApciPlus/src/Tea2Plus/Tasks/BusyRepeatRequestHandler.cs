/*
 * Keeps what is needed to open a node's security access with a fingerprint, so a repeated request
 * can leave access and enter it again. HasLeftSecurity records whether the access was last left or
 * entered. Both operations go through the security object registered for this task's connection
 * and node.
 */
using Torronix.ApciPlus.Architecture.Security;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.CommunicationBroking;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.Securities;
using System.Collections.Generic;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
  class BusyRepeatRequestHandler
  {
    private readonly ServiceTask task;
    private readonly Tea2PlusNode node;
    private readonly byte accessLevel;
    private readonly ISecurityData securityData;
    private readonly Fingerprint fingerprint;


    public bool HasLeftSecurity { get; private set; }

    public BusyRepeatRequestHandler(ServiceTask task, Tea2PlusNode node, byte accessLevel, ISecurityData securityData, Fingerprint fingerprint)
    {
      this.task = task;
      this.node = node;
      this.accessLevel = accessLevel;
      this.securityData = securityData;
      this.fingerprint = fingerprint;

      HasLeftSecurity = false;
    }


    public void EnterSecurity()
    {
      // Enters with the stored security data and fingerprint, which is written under the single
      // identifier from FingerprintDids.
      NodeSecurity.Enter(securityData, accessLevel, fingerprint, FingerprintDids);
      HasLeftSecurity = false;
    }


    public void LeaveSecurity()
    {
      // Only the access level is passed here; security data, fingerprint and identifiers are not
      // needed to leave.
      NodeSecurity.Leave(null, accessLevel, null, null);
      HasLeftSecurity = true;
    }


    private static IEnumerable<DataIdentifier> FingerprintDids
    {
      get { return new[] { (DataIdentifier)0xF185 }; }
    }


    private Architecture.Security.Security NodeSecurity
    {
      // Looked up again on every use, by the connection of the task's application layer and then
      // by node.
      get { return SecurityManager.Instance.NodeSecurities[CommunicationBroker.Instance.GetConnection(task.AppLayer)][node]; }
    }
  }
}
