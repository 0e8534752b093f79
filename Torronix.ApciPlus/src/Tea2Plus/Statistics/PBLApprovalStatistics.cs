/*
 * Records the ticks spent on the PBL approval step, fixed at construction.
 */
using System;

namespace Torronix.ApciPlus.Tea2Plus.Statistics
{
    public class PblApprovalStatistics
    {
        internal PblApprovalStatistics(Int64 ticks)
        {
            this.Ticks = ticks;
        }

        public Int64 Ticks { get; private set; }
    }
}
