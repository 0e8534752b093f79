using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Checking;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Architecture
{
    #region ImplementationInfo

    /// <summary>
    /// A root cause is something that is wrong and needs to be corrected,
    /// possibly by software, on the ECU or in the application or service tool.
    /// </summary>
    internal class RootCause : IRootCause
    {
        /// <summary>
        /// Plain data record. All four values are fixed once constructed.
        /// </summary>
        public RootCause(string component, string mission, string location, string cause)
        {
            Component = component;
            Mission = mission;
            Location = location;
            Text = cause;
        }
        /// <summary>
        /// The architecture allocated software component (or ECU) to which
        /// the root cause is related.
        /// </summary>
        public string Component { get; }

        /// <summary>
        /// The name of the mission in which the problem is detected. The problem
        /// may however have originated somewhere else.
        /// </summary>
        public string Mission { get; }

        /// <summary>
        /// The software component, ECU or other where the cause is located (that
        /// is the problem to be corrected). Should be a more precise name than
        /// the ECU the RootCause is related to.
        /// </summary>
        public string Location { get; }

        /// <summary>
        /// A description of the cause that is to be corrected.
        /// </summary>
        public string Text { get; }
    }

    /// <summary>
    /// A symptom is a situation that can be observed in the system and is an
    /// indication that something is wrong. However we don't know where
    /// the problem is located, and the symptom may be due to an error
    /// anywhere in the system.
    /// </summary>
    /// <remarks>
    /// The difference between Symptoms and root causes is subtle.
    /// A problem begins as a symptom and we would like to say its a
    /// root cause, but it's not that easy since someone may decide
    /// to work around the problem in software where the symptom is
    /// observed rather than finding the root cause and correct it.
    /// </remarks>
    internal class Symptom : ISymptom
    {
        public Symptom(string text)
        {
            Text = text;
        }
        /// <summary>
        /// A description of the symptom (a situation that can be observed that
        /// may be due to something wrong in the system).
        /// </summary>
        public string Text { get; }
    }
    #endregion

    /// <summary>
    /// Contains the extended system information which (among other things)
    /// can help to explain and diagnose problems in the cluster of ECUs.
    /// </summary>
    /// <remarks>
    /// This class is used to collect implementation aspects of an DTC
    /// before a failureEvent has happened. Some fields are copied
    /// from the DTC model before the event.
    /// </remarks>
    internal class DtcImplementationInfo : IDtcImplementationInfo
    {
        /// <summary>
        /// The lists start empty rather than null, so IsEmpty can call Any on them.
        /// </summary>
        public DtcImplementationInfo()
        {
            PossibleRootCauses = new List<IRootCause>();
            ObservableSymptoms = new List<ISymptom>();
        }

        /// <summary>
        /// Whether this object has no real information. Typically used to decide
        /// whether or not to keep it an object.
        /// </summary>
        public bool IsEmpty => FailureEvent == null
                            && PossibleRootCause == null
                            && InhibitionCriteria == null
                            && InhibitedByTheFollowingDtcs == null
                            && DtcMonitorTestConditions == null
                            && DtcMonitorDetectionTime == null
                            && FunctionalBehaviorDescription == null
                            && VehicleModeSpecificDtc == default(VehicleModeFlag)
                            && ProcedureToEraseConfirmedDtc == null
                            && ProposedManufacturingCorrectiveAction == null
                            && ConnectorInformation == null
                            && !PossibleRootCauses.Any()
                            && !ObservableSymptoms.Any();

        /// <summary>
        /// Under what circumstances an ECU might conclude that a fault has
        /// occurred.
        /// </summary>
        public string FailureEvent { get; internal set; }

        /// <summary>
        /// One possible root cause, as simple string.
        /// </summary>
        public string PossibleRootCause { get; internal set; }

        /// <summary>
        /// One or more possible root causes explaining why this DTC occur from
        /// the point of view of ECU software and hardware.
        /// </summary>
        public IEnumerable<IRootCause> PossibleRootCauses { get; internal set; }

        /// <summary>
        /// Phenomena that may be caused by the DTC and may be seen by driver.
        /// </summary>
        public IEnumerable<ISymptom> ObservableSymptoms { get; internal set; }

        /// <summary>
        /// Events or states which might make DTC not run or be set.
        /// Application/system dependent. 
        /// </summary>
        public string InhibitionCriteria { get; internal set; }

        /// <summary>
        /// Verbal description explicitly stating which other DTCs are inhibited by
        /// this one.
        /// </summary>
        public string InhibitedByTheFollowingDtcs { get; internal set; }

        /// <summary>
        /// A description of the test conditions, as support when someone wants to test the DTC.
        /// </summary>
        public string DtcMonitorTestConditions { get; internal set; }

        /// <summary>
        /// States the time needed for diagnostic monitoring.
        /// </summary>
        public string DtcMonitorDetectionTime { get; internal set; }

        /// <summary>
        /// What functions will be affected if this DTC occurs? Describes what
        /// if any limitations or limp-home flag will result.
        /// </summary>
        public string FunctionalBehaviorDescription { get; internal set; }

        /// <summary>
        /// Bit field flags showing whether this DTC is Vehicle Mode specific
        /// or not. When the DTC is not mode specific bits are cleared,
        /// otherwise it is set.
        /// </summary>
        public VehicleModeFlag VehicleModeSpecificDtc { get; internal set; }

        /// <summary>
        /// Procedure to erase the DTC that can be performed by the repair
        /// technician without additional manufacturers-specific tools.
        /// </summary>
        public string ProcedureToEraseConfirmedDtc { get; internal set; }

        /// <summary>
        /// Description of the proposed diagnostic trouble code conformation
        /// and diagnostic time for the manufacturing process.
        /// </summary>
        public string ProposedManufacturingCorrectiveAction { get; internal set; }

        /// <summary>
        /// A verbal description of where the affected component is located/mounted,
        /// where the wires run, where in the connector the affected pin is, etc.
        /// </summary>
        public string ConnectorInformation { get; internal set; }
    }
}
