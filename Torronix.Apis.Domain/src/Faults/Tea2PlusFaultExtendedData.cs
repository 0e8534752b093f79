/*
 * Holds Tea2Plus fault occurrence data, set once in the constructor; any argument left out stays
 * null.
 */
using System;

namespace Torronix.Apis.Domain.Faults
{
    public class Tea2PlusFaultExtendedData : IFaultExtendedData
    {
        public DateTime? FirstOccurence { get; }
        public DateTime? LastOccurence { get; }
        public int? OccurenceCount { get; }

        /// <summary>
        /// Optional parameters let callers name only what they have, for example firstOccurence
        /// alone.
        /// </summary>
        public Tea2PlusFaultExtendedData(
            DateTime? firstOccurence = null,
            DateTime? lastOccurence = null,
            int? occurenceCount = null
            )
        {
            FirstOccurence = firstOccurence;
            LastOccurence = lastOccurence;
            OccurenceCount = occurenceCount;
        }
    }
}
