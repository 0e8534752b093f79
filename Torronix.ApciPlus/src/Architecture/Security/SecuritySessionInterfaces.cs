/*
 * Declares internal security contracts. ISecurity enters and leaves a security level, and
 * ISecurityTarget initializes and terminates one with a priority. Both act with security data, a
 * fingerprint and data identifiers. ISecurityManager finds the ISecurity for a connection and a
 * node through two nested lookups.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Tea2Plus;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;

namespace Torronix.ApciPlus.Architecture.Security
{
  interface ISecurity
  {
    void Enter(ISecurityData securityData, byte securityLevel, IFingerprint fingerprint, IEnumerable<DataIdentifier> dids);

    void Leave(ISecurityData securityData, byte securityLevel, IFingerprint fingerprint, IEnumerable<DataIdentifier> dids);
  }

  interface ISecurityTarget
  {
    void Initialize(ISecurityData securityData, byte securityLevel, IFingerprint fingeprint, IEnumerable<DataIdentifier> dids, int priority);
    void Terminate(ISecurityData securityData, byte securityLevel, IFingerprint fingerprint, IEnumerable<DataIdentifier> dids, int priority);
  }

  interface ISecurityManager
  {
    ISecurityCollection<IConnection, INode> NodeSecurities { get; }
  }

  interface ISecurityCollection<Key>
  {
    ISecurity this[Key key] { get; }
  }

  /// <summary>
  /// The two-key collection returns a one-key collection, so NodeSecurities[connection][node]
  /// yields the ISecurity for that pair.
  /// </summary>
  interface ISecurityCollection<Key1, Key2>
  {
    ISecurityCollection<Key2> this[Key1 key] { get; }
  }
}
