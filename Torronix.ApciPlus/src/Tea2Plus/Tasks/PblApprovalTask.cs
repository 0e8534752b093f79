/*
 * Approves a newly downloaded primary boot loader: the node hands out a seed on security access
 * level 0x11 (request seed), the seed is signed with the signer the caller provides (for the boot
 * loader's part number) and the signature is sent back on level 0x12 (send key). A seed of only
 * zero bytes means the boot loader is approved already. The time it took is kept as statistics.
 */
using System;
using System.Linq;
using Torronix.ApciPlus.Architecture.Tasks;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.Statistics;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class PblApprovalTask : SequentialTaskSet
    {
        internal const byte RequestSeedLevel = 0x11;

        private readonly IApplicationLayerProvider provider;
        private readonly ushort ta;
        private readonly NodeProgrammingTask.SignPblSeed sign;
        private readonly Stopwatch stopwatch = new Stopwatch();

        public PblApprovalTask(IApplicationLayerProvider provider, Tea2PlusNode node, NodeProgrammingTask.SignPblSeed sign, int priority)
            : base(priority)
        {
            if (sign == null)
            {
                throw new ArgumentNullException(nameof(sign));
            }

            this.provider = provider;
            this.sign = sign;
            ta = node.Id.PhysicalAddress;
            var requestSeed = new SecurityAccessTask(provider, ta, TAType.Physical, RequestSeedLevel, null, priority);
            Add(new Cliff(this, () => stopwatch.ResetTicks()));
            Add(requestSeed);
            Add(new Cliff<SecurityAccessTask>(requestSeed, SendSignature));
            Add(new Cliff(this, () => Statistics = new PblApprovalStatistics(stopwatch.Ticks)));
        }

        public PblApprovalStatistics Statistics { get; private set; }

        private void SendSignature(SecurityAccessTask requestSeed)
        {
            byte[] seed = requestSeed.Seed ?? new byte[0];
            if (seed.All(b => b == 0))
            {
                return;
            }

            byte[] signature = sign(seed);
            if (signature == null)
            {
                throw new InvalidOperationException(string.Format("No signature for the boot loader approval of node {0:X}.", ta));
            }

            Insert(Tasks.IndexOf(requestSeed) + 2, new SecurityAccessTask(provider, ta, TAType.Physical, RequestSeedLevel + 1, signature, Priority));
        }
    }
}
