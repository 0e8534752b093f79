/*
 * Records the post-programming step: total ticks, the ticks for returning to the default session,
 * and per-key reset and awake statistics. The longer constructor stores the caller's dictionaries
 * by reference, so later changes to them show here. The shorter one sets only TotalTicks, leaving
 * GoToDefaultSession at 0 and both dictionaries null.
 */
using System;
using System.Collections.Generic;


namespace Torronix.ApciPlus.Tea2Plus.Statistics
{
    public class PostProgrammingStepStatistics
    {
        internal PostProgrammingStepStatistics(Int64 totalTicks, Dictionary<String, EcuResetStatistics> ecuResetStatistics, Dictionary<String, EcuAwakeStatistics> ecuAwakeStatistics, Int64 goToDefaultSession)
        {
            this.TotalTicks = totalTicks;
            this.EcuResetStatistics = ecuResetStatistics;
            this.EcuAwakeStatistics = ecuAwakeStatistics;
            this.GoToDefaultSession = goToDefaultSession;
        }

        internal PostProgrammingStepStatistics(Int64 totalTicks)
        {
            this.TotalTicks = totalTicks;
        }

        public Int64 TotalTicks { get; private set; }
        public Int64 GoToDefaultSession { get; private set; }
        public Dictionary<String, EcuResetStatistics> EcuResetStatistics { get; private set; }
        public Dictionary<String, EcuAwakeStatistics> EcuAwakeStatistics { get; private set; }
    }
}
