/*
 * Describes which fault data to read: property flags, an optional DTC format, and which snapshot
 * and extended data records to request. The two-argument constructor forwards to the four-argument
 * one, using the all-snapshot and all-extended-data defaults from the private helpers. Values are
 * fixed once built, because the record setters are private and the flags and format fields are
 * read-only.
 */
using Torronix.ApciPlus.Architecture.Commands.Fault;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Tea2Plus.Entities;

namespace Torronix.ApciPlus.Tea2Plus.Commands.Fault
{
    /// <summary>
    ///     A structure representing Tea2Plus Fault properties
    /// </summary>
    public struct Tea2PlusFaultProperties : IFaultProperties
    {
        private readonly FaultProperty flags;
        private readonly DtcFormat? dtcFormat;
        private SnapshotRecordNumber snapshotRecordNumber;
        private ExtendedDataRecordNumber extendedDataRecordNumber;

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="flags">The output property Flags (default value: All flags)</param>
        /// <param name="dtcFormat">The output property DtcFormat (default value: null)</param>
        public Tea2PlusFaultProperties(FaultProperty flags, DtcFormat? dtcFormat = null)
            : this(
                flags,
                dtcFormat,
                Tea2PlusFaultProperties.GetDefaultSnapshotDataSet(),
                Tea2PlusFaultProperties.GetDefaultExtendedDataSet())
        {
        }

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="flags">The output property Flags (default value: All flags)</param>
        /// <param name="dtcFormat">The output property DtcFormat (default value: null)</param>
        /// <param name="snapshotRecordNumber">The output property SnapshotRecordNumber (default value: AllSnapshotData)</param>
        /// <param name="extendedDataRecordNumber">The output property ExtendedDataRecordNumber (default value: AllExtendedData)</param>
        public Tea2PlusFaultProperties(
            FaultProperty flags,
            DtcFormat? dtcFormat,
            SnapshotRecordNumber snapshotRecordNumber,
            ExtendedDataRecordNumber extendedDataRecordNumber)
        {
            // A struct constructor must have every field assigned before it can call a property
            // setter on this; assigning a fresh zeroed instance first satisfies that, so the two
            // record properties below can be set through their private setters.
            this = new Tea2PlusFaultProperties();
            this.flags = flags;
            this.dtcFormat = dtcFormat;
            this.SnapshotRecordNumber = snapshotRecordNumber;
            this.ExtendedDataRecordNumber = extendedDataRecordNumber;
        }

        #region Default Properties

        /// <summary>
        /// These defaults apply only through the two-argument constructor;
        /// default(Tea2PlusFaultProperties) or new Tea2PlusFaultProperties() leaves both record
        /// numbers at their enum's zero value and the format null.
        /// </summary>
        private static SnapshotRecordNumber GetDefaultSnapshotDataSet()
        {
            return SnapshotRecordNumber.AllSnapshotData;
        }

        private static ExtendedDataRecordNumber GetDefaultExtendedDataSet()
        {
            return ExtendedDataRecordNumber.AllExtendedData;
        }

        #endregion

        #region IFaultProperties Members

        /// <summary>
        ///     Gets the Properties flags
        /// </summary>
        public FaultProperty Flags => this.flags;

        /// <summary>
        ///     Gets the Dtc format associated with this fault
        /// </summary>
        public DtcFormat? DtcFormat => this.dtcFormat;

        #endregion IFaultProperties Members

        /// <summary>
        ///     Gets the SnapshotRecordNumber
        /// </summary>
        public SnapshotRecordNumber SnapshotRecordNumber
        {
            get => this.snapshotRecordNumber;
            // The private setter is called only from the constructor, so callers cannot change the
            // record number after construction.
            private set => this.snapshotRecordNumber = value;
        }

        /// <summary>
        ///     Gets the ExtendedDataRecordNumber
        /// </summary>
        public ExtendedDataRecordNumber ExtendedDataRecordNumber
        {
            get => this.extendedDataRecordNumber;
            private set => this.extendedDataRecordNumber = value;
        }
    }
}
