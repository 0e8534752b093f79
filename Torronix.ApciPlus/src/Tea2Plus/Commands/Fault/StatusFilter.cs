/*
 * Turns a list of fault statuses into one DTC status mask for reading faults. The constructors
 * fill a private list, and the mask property folds that list into flag bits each time it is read.
 * Clone builds a new filter from the same statuses and skip setting. The list and
 * SkipInactiveHealed are the only state, and both can change after construction through Statuses
 * and the setter, so the mask always reflects their current values.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands.Fault;
using Torronix.ApciPlus.Checking;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Logging;

namespace Torronix.ApciPlus.Tea2Plus.Commands.Fault
{
    /// <summary>
    ///     DTCStatusMask filter for <see cref="ReadAllFaultsCommand" /> command
    /// </summary>
    [Serializable]
    public class StatusFilter : IFaultFilter
    {
        #region Private members

        /// <summary>
        ///     Array that holds the input statuses
        /// </summary>
        private readonly List<Status> faultStatuses = new List<Status>();

        #endregion

        /// <summary>
        ///     Creates a status filter without any statuses
        /// </summary>
        public StatusFilter() => this.SkipInactiveHealed = false;

        /// <summary>
        ///     Creates an tea2+ status filter with given parameters
        /// </summary>
        /// <param name="statuses">Status with filters to set</param>
        /// <param name="skipInactiveHealed">Whether or not to skip dtcs from previous cycle</param>
        public StatusFilter(IEnumerable<Status> statuses, bool skipInactiveHealed = false)
        {
            this.SkipInactiveHealed = skipInactiveHealed;
            // AddRange copies the given entries into this filter's own list, so later changes to
            // the passed sequence don't affect it; a null sequence throws ArgumentNullException.
            this.faultStatuses.AddRange(statuses);
        }

        #region IFaultFilter Members
        /// <summary>
        ///     Translates the Tea2Plus position status definition to the available for iso
        /// </summary>
        internal DtcStatusByte DtcStatusByteCombination
        {
            get
            {
                // Starts from no bits, so an empty status list yields 0x00, and each status then
                // ORs in its bits. Example: [Active, Healed] with SkipInactiveHealed false gives
                // TestFailed | ConfirmedDtc | 0x20.
                var isoStatusByte = (DtcStatusByte)0x00;
                foreach (var faultStatus in this.faultStatuses)
                {
                    switch (faultStatus)
                    {
                        case Status.Active:
                            isoStatusByte |= DtcStatusByte.TestFailed;
                            break;
                        case Status.Healed:
                            isoStatusByte |= DtcStatusByte.ConfirmedDtc;
                            // With SkipInactiveHealed set, continue jumps to the next status of
                            // the foreach, so Healed contributes only ConfirmedDtc and the 0x20
                            // bit is left out.
                            if (this.SkipInactiveHealed)
                            {
                                continue;
                            }

                            isoStatusByte |= (DtcStatusByte)0x20;
                            break;
                        case Status.InactiveHealed:
                            isoStatusByte |= (DtcStatusByte)0x00;
                            break;
                        case Status.ActiveInactiveHealed:
                            // Assigns rather than ORs and sets every bit, so bits from earlier
                            // statuses are already included and later statuses cannot add any.
                            isoStatusByte = (DtcStatusByte)0xFF;
                            break;
                        case Status.ActiveInactiveHealedPendingConfirmedMalfunctionIndicator:
                            isoStatusByte |= (DtcStatusByte)0xD6;
                            break;
                        case Status.Pending:
                            isoStatusByte |= DtcStatusByte.PendingDtc;
                            break;
                        default:
                            // A status outside the handled cases throws only when the mask is
                            // read; the constructors accept any value.
                            throw new ArgumentOutOfRangeException();
                    }
                }

                return isoStatusByte;
            }
        }

        /// <summary>
        ///     The list of DTCStatus associated with this filter
        /// </summary>
        public List<Status> Statuses => this.faultStatuses;

        #endregion

        /// <summary>
        ///     Sets whether to skip healed dtcs from previous cycle
        /// </summary>
        public bool SkipInactiveHealed { get; set; }

        // Interface explicit for 'Clone'
        object IFilter.Clone() => this.Clone();

        #region IFilter Clone Member

        /// <summary>
        ///     Returns a deep copy of this instance
        /// </summary>
        /// <returns>A depp copy of this instance</returns>
        public StatusFilter Clone() => new StatusFilter(this.faultStatuses, this.SkipInactiveHealed);

        #endregion
    }
}
