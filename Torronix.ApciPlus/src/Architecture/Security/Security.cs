/*
 * Security access of one node. Enter unlocks a security level on the target only when that level
 * is not already entered, and Leave terminates it when the last Enter of the level is left, so
 * nested users share one unlock. ResetSecurity forgets every entered level without contacting the
 * node, for when the node has lost its security access by itself (for example on leaving the
 * extended session). Enter and Leave run under the parent's synchronization object, so the nodes
 * of one connection are unlocked one at a time.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Tea2Plus;

namespace Torronix.ApciPlus.Architecture.Security
{
    internal class Security : ISecurity
    {
        /// <summary>
        /// Priority handed to the target; security requests are not ordered among themselves.
        /// </summary>
        private const int Priority = 0;

        private readonly IReservable parent;
        private readonly ISecurityTarget target;

        /// <summary>
        /// Number of Enter calls not yet matched by Leave, per security level.
        /// </summary>
        private readonly Dictionary<byte, uint> entries = new Dictionary<byte, uint>();

        public Security(IReservable parent, ISecurityTarget target)
        {
            this.parent = parent;
            this.target = target;
        }

        public void Enter(ISecurityData securityData, byte securityLevel, IFingerprint fingerprint, IEnumerable<DataIdentifier> dids)
        {
            lock (parent.SyncObject)
            {
                entries.TryGetValue(securityLevel, out uint count);
                if (count == 0)
                {
                    target.Initialize(securityData, securityLevel, fingerprint, dids, Priority);
                }

                entries[securityLevel] = count + 1;
            }
        }

        public void Leave(ISecurityData securityData, byte securityLevel, IFingerprint fingerprint, IEnumerable<DataIdentifier> dids)
        {
            lock (parent.SyncObject)
            {
                if (!entries.TryGetValue(securityLevel, out uint count))
                {
                    return;
                }

                if (count > 1)
                {
                    entries[securityLevel] = count - 1;
                    return;
                }

                entries.Remove(securityLevel);
                target.Terminate(securityData, securityLevel, fingerprint, dids, Priority);
            }
        }

        public void ResetSecurity()
        {
            lock (parent.SyncObject)
            {
                entries.Clear();
            }
        }
    }
}
