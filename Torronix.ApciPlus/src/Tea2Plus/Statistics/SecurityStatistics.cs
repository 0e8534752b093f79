/*
 * Splits a security step's time into ticks for security access and ticks for writing the
 * fingerprint; internal setters let assembly code update either later.
 */
using System;

namespace Torronix.ApciPlus.Tea2Plus.Statistics
{
    public class SecurityStatistics
    {
        internal SecurityStatistics(Int64 securityAccessTicks, Int64 writeFingerprintTicks)
        {
            this.SecurityAccessTicks = securityAccessTicks;
            this.WriteFingerprintTicks = writeFingerprintTicks;
        }

        public Int64 SecurityAccessTicks { get; internal set; }
        public Int64 WriteFingerprintTicks { get; internal set; }
    }
}
