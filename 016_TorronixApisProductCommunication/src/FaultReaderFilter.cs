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
        NoFilter = 1 << 4
    }
}
