/*
 * Holds one row of diagnostic trouble code data as a flat set of string properties. It covers the
 * code and its description, counting and ageing settings, snapshot and lamp settings, test
 * conditions, effects on the vehicle and repair hints. The class has no behaviour: values are set
 * and read only through its auto-properties, and nothing checks or converts them.
 */
using System;

namespace BeldaRen.Model.BS6
{
    #region SncCode Information
    /// <summary>
    /// Every field is a string, even ones that look numeric such as AgeingCycles, CountInStep or
    /// SPNNumber. A caller that needs a number has to parse it and handle text that doesn't parse.
    /// </summary>
    public class Sheet1
    {
        public string MswID { get; set; }
        public string ContainerName { get; set; }
        public string Version { get; set; }
        public string Type { get; set; }
        public string ContainerState { get; set; }
        public string ShortName { get; set; }
        public string DOID { get; set; }
        public string StdName { get; set; }
        public string DTCDescription { get; set; }
        /// <summary>
        /// DTCCode and FTB are kept as separate properties, and nothing in this class joins them.
        /// </summary>
        public string DTCCode { get; set; }
        public string FTB { get; set; }
        public string FTBName { get; set; }
        public string AgeingCycles { get; set; }
        public string CountInStep { get; set; }
        public string CountOutStep { get; set; }
        public string AgeingSupport { get; set; }
        public string MonitorInitialization { get; set; }
        public string OpCycle { get; set; }
        public string SnapshotCode { get; set; }
        public string SnapshotRecord0x20Used { get; set; }
        public string UseJumpUp { get; set; }
        public string EmissionRelated { get; set; }
        public string EmissionRelFuncGroupId { get; set; }
        public string DtcClassId { get; set; }
        public string SnapshotObjectCode { get; set; }
        public string EuroVISnapshotID { get; set; }
        public string WarningIndicatorBit { get; set; }
        public string DWWMotivate { get; set; }
        public string SPNNumber { get; set; }
        public string FMI1939Number { get; set; }
        public string LampStatusID { get; set; }
        public string VerificationClass { get; set; }
        public string VerificationClassCondition { get; set; }
        public string DemonstrationTest { get; set; }
        public string Preconditioning { get; set; }
        public string FailureEvent { get; set; }
        /// <summary>
        /// PossibleRootCause and ProbableRootCause are two distinct properties, so setting one
        /// leaves the other unchanged.
        /// </summary>
        public string PossibleRootCause { get; set; }
        public string InhibitionCiriteria { get; set; }
        /// <summary>
        /// Holds the inhibiting DTCs as a single string, and any list inside it is not split here.
        /// </summary>
        public string InhibitedByTheFollowingDTCs { get; set; }
        public string DTCMonitorTestConditions { get; set; }
        public string DTCMonitorDetectionTime { get; set; }
        public string EffectOnVehicle { get; set; }
        public string ProcedureToEraseConfirmedDTC { get; set; }
        public string ProbableRootCause { get; set; }
        public string ConnectorInformation { get; set; }
        public string Running { get; set; }
        public string PreRunning { get; set; }
        public string Cranking { get; set; }
        public string VerificationClassDoid { get; set; }
        public string MissingPoints { get; set; }
    }
    #endregion
}
