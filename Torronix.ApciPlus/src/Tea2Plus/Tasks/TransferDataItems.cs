/*
 * Counts the TransferData requests of one block transfer: how many were sent, and how many of
 * them were resends of a block the node did not accept the first time.
 */
using System.Threading;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class TransferDataItems
    {
        private long serviceCount;
        private long serviceResendCount;

        public long ServiceCount => Interlocked.Read(ref serviceCount);

        public long ServiceResendCount => Interlocked.Read(ref serviceResendCount);

        public void CountSent(bool isResend)
        {
            Interlocked.Increment(ref serviceCount);
            if (isResend)
            {
                Interlocked.Increment(ref serviceResendCount);
            }
        }
    }
}
