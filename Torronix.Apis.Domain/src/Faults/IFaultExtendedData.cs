/*
 * Optional occurrence history of a fault; any value may be null.
 */
using System;

namespace Torronix.Apis.Domain.Faults
{
    public interface IFaultExtendedData
    {
        DateTime? FirstOccurence { get; }
        DateTime? LastOccurence { get; }
        int? OccurenceCount { get; }
    }
}
