/*
 * Small services the ported driver code shares: debug traces and failed assertions go to the
 * assembly's private log, and GetTickCount gives the millisecond tick count that the ports and
 * monitors use for their time stamps and elapsed times.
 */
using System;
using Torronix.ApciPlus.Logging;

namespace Torronix.ApciPlus.ApciWrapper
{
    internal static class Helper
    {
        private static readonly PrivateLog privateLog = new PrivateLog(typeof(Helper));

        /// <summary>
        /// Writes a debug trace line to the private log; nothing is written while debug output is
        /// off there.
        /// </summary>
        public static void APCIDEBUG(string text)
        {
            privateLog.Debug((object)text);
        }

        /// <summary>
        /// Milliseconds since the system started. The value wraps after about 49.7 days, so
        /// callers take unsigned differences.
        /// </summary>
        public static uint GetTickCount()
        {
            return unchecked((uint)Environment.TickCount);
        }

        /// <summary>
        /// Logs message as a warning when condition is false; execution goes on either way.
        /// </summary>
        public static void MYASSERT(bool condition, string message)
        {
            if (!condition)
            {
                privateLog.Warn((object)message);
            }
        }
    }
}
