/*
 * Bit flags combined with |; for example IncludeActive | IncludeInactive equals 3. NoFilter has
 * its own bit, 16, rather than zero, so HasFlag can test it.
 */
using System;

namespace Torronix.Apis.ProductCommunication.Adapter.Common
{
    [Flags]
    public enum FaultReaderFilter
    {
        /// <summary>Filter Active faults</summary>
        IncludeActive = 1,
        /// <summary>Filter Inactive faults</summary>
        IncludeInactive = 1 << 1,
        /// <summary>Filter InactiveHealed faults</summary>
        IncludeInactiveHealed = 1 << 2,
        /// <summary>Filter VerifiedOk faults</summary>
        IncludeVerifiedOk = 1 << 3,
        /// <summary>No filters should be applied</summary>
        NoFilter = 1 << 4,
        /// <summary>Read active faults</summary>
        ActiveFaults = IncludeActive,
        /// <summary>Read previously active faults</summary>
        PreviouslyActiveFaults = IncludeInactive,
        /// <summary>Read pending faults</summary>
        PendingFaults = 1 << 7,
        /// <summary>Read historical faults, together with previously active faults</summary>
        HistoricalFaults = IncludeInactiveHealed,
        /// <summary>Read faults of every status, without status filtering</summary>
        AllFaults = NoFilter,
        /// <summary>Include readiness faults: those pending confirmation</summary>
        IncludeReadiness = PendingFaults,
        /// <summary>Include hidden faults: every status, without status filtering</summary>
        IncludeHidden = AllFaults,
        /// <summary>Include the fault history</summary>
        IncludeHistory = HistoricalFaults | PreviouslyActiveFaults,
        /// <summary>Read the active, previously active and pending faults</summary>
        StatusOnly = ActiveFaults | PreviouslyActiveFaults | PendingFaults,
        /// <summary>Read every fault</summary>
        All = AllFaults | StatusOnly | HistoricalFaults
    }
}
