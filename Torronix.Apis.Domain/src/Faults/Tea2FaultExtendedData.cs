/*
 * Holds TEA2 fault occurrence data, set once in the constructor; any argument left out stays null.
 */
using System;

namespace Torronix.Apis.Domain.Faults
{
    public class Tea2FaultExtendedData : IFaultExtendedData
    {
        public DateTime? FirstOccurence { get; }
        public DateTime? LastOccurence { get; }
        public int? OccurenceCount { get; }

        /// <summary>
        /// Optional parameters let callers pass only the values they have, for example
        /// occurenceCount: 3 alone.
        /// </summary>
        public Tea2FaultExtendedData(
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
