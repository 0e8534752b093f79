/*
 * Opens security access to one node: asks for a seed at the security level, lets the security
 * data compute the key and sends it at the next (even) level. A seed of only zero bytes means the
 * level is open already and no key is sent. When a fingerprint is to be written, it is then written
 * to each of the given data identifiers. Statistics tell how long the access and the fingerprint
 * writing took.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Tasks;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Tea2Plus.Statistics;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class SecurityTask : SequentialTaskSet
    {
        private readonly Func<byte, byte[], ServiceTask> createSecurityAccess;
        private readonly Func<DataIdentifier, byte[], ServiceTask> createWriteData;
        private readonly ISecurityData securityData;
        private readonly IFingerprint fingerprint;
        private readonly IEnumerable<DataIdentifier> dids;
        private readonly bool writeFingerprint;
        private readonly Stopwatch stopwatch = new Stopwatch();
        private long securityAccessTicks;

        internal SecurityTask(Func<byte, byte[], ServiceTask> createSecurityAccess, Func<DataIdentifier, byte[], ServiceTask> createWriteData,
                              ISecurityData securityData, IFingerprint fingerprint, IEnumerable<DataIdentifier> dids, bool writeFingerprint, int priority)
            : base(priority)
        {
            this.createSecurityAccess = createSecurityAccess;
            this.createWriteData = createWriteData;
            this.securityData = securityData;
            this.fingerprint = fingerprint;
            this.dids = dids;
            this.writeFingerprint = writeFingerprint;
            var requestSeed = (SecurityAccessTask)createSecurityAccess(securityData.AccessLevel, securityData.AccessDataRecord);
            Add(new Cliff(this, () => stopwatch.ResetTicks()));
            Add(requestSeed);
            Add(new Cliff<SecurityAccessTask>(requestSeed, SendKey));
            Add(new Cliff(this, StartFingerprint));
            if (writeFingerprint && fingerprint != null && dids != null)
            {
                foreach (DataIdentifier did in dids)
                {
                    Add(createWriteData(did, fingerprint.Data));
                }
            }

            Add(new Cliff(this, EndFingerprint));
        }

        public SecurityStatistics Statistics { get; private set; }

        private void SendKey(SecurityAccessTask requestSeed)
        {
            byte[] seed = requestSeed.Seed ?? new byte[0];
            if (seed.All(b => b == 0))
            {
                return;
            }

            byte[] key = securityData.CalculateKey(seed);
            int index = Tasks.IndexOf(requestSeed) + 2;
            Insert(index, createSecurityAccess((byte)(securityData.AccessLevel + 1), key));
        }

        private void StartFingerprint()
        {
            securityAccessTicks = stopwatch.ResetTicks();
        }

        private void EndFingerprint()
        {
            Statistics = new SecurityStatistics(securityAccessTicks, stopwatch.ResetTicks());
        }
    }

    /// <summary>
    /// Builds the tasks that open security access.
    /// </summary>
    internal static class Helper
    {
        /// <summary>
        /// Security access to ta on an application layer. The fingerprint is written unless
        /// useEncryptedWriteFingerprint is false (levels whose access writes no fingerprint).
        /// </summary>
        public static SecurityTask CreateSecurityTask(IDiagnosticServices appLayer, ushort sa, ushort ta, ISecurityData securityData, IFingerprint fingerprint,
                                                      IEnumerable<DataIdentifier> dids, int priority, bool useEncryptedWriteFingerprint)
        {
            return new SecurityTask(
                (level, data) => new SecurityAccessTask(appLayer, sa, ta, TAType.Physical, level, data, priority),
                (did, data) => new WriteDataByIdentifierTask(appLayer, sa, ta, TAType.Physical, false, (ushort)did, data, priority),
                securityData, fingerprint, dids, useEncryptedWriteFingerprint, priority);
        }

        /// <summary>
        /// Security access to ta through a provider, whose application layer is looked up when the
        /// requests are sent; the fingerprint is written.
        /// </summary>
        public static SecurityTask CreateSecurityTask(IApplicationLayerProvider provider, ushort ta, ISecurityData securityData, IFingerprint fingerprint,
                                                      IEnumerable<DataIdentifier> dids, int priority)
        {
            return new SecurityTask(
                (level, data) => new SecurityAccessTask(provider, ta, TAType.Physical, level, data, priority),
                (did, data) => new WriteDataByIdentifierTask(provider, ta, TAType.Physical, false, (ushort)did, data, priority),
                securityData, fingerprint, dids, true, priority);
        }
    }
}
