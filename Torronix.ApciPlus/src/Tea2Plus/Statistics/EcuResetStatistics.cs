/*
 * Records the ticks spent on one ECU reset, fixed at construction.
 */
using System;

namespace Torronix.ApciPlus.Tea2Plus.Statistics
{
    public class EcuResetStatistics
    {
        internal EcuResetStatistics(Int64 ticks)
        {
            this.Ticks = ticks;
        }
        public Int64 Ticks { get; private set; }
    }
}
