/*
 * Records how many ticks the programming dependency check took; the internal constructor sets the
 * value once.
 */
using System;

namespace Torronix.ApciPlus.Tea2Plus.Statistics
{
    public class CheckProgrammingDependenciesStatistics
    {
        internal CheckProgrammingDependenciesStatistics(Int64 ticks)
        {
            this.Ticks = ticks;
        }

        public Int64 Ticks { get; private set; }
    }
}
