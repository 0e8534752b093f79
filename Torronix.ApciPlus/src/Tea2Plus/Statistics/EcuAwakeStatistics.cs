/*
 * Records the ticks spent on one ECU awake step, fixed at construction.
 */
using System;

namespace Torronix.ApciPlus.Tea2Plus.Statistics
{
    public class EcuAwakeStatistics
    {
        internal EcuAwakeStatistics(Int64 ticks)
        {
            this.Ticks = ticks;
        }
        public Int64 Ticks { get; private set; }
    }
}
