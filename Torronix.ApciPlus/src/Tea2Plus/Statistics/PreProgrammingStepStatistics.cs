/*
 * Records the total ticks of the pre-programming step; only the constructor sets the value.
 */
using System;

namespace Torronix.ApciPlus.Tea2Plus.Statistics
{
    public class PreProgrammingStepStatistics
    {
        internal PreProgrammingStepStatistics(Int64 totalTicks)
        {
            this.TotalTicks = totalTicks;
        }

        public Int64 TotalTicks { get; private set; }
    }
}
