/*
 * Shapes fault code data: LastDTCModel holds one FaultModel list per electronic unit. Each
 * FaultModel bundles the node the fault came from, the code's identifier bytes and text, its
 * status flags and lamp text, and extended occurrence data. FaultModel creates all four parts up
 * front, so they are non-null after construction unless code or JSON sets them to null.
 */
using System;
using System.Collections.Generic;

namespace BeldaRen.Model.FaultM
{
    public class LastDTCModel
    {
        public List<FaultModel> Last_EmsFaultList { get; set; }
        public List<FaultModel> Last_IecuFaultList { get; set; }
        public List<FaultModel> Last_AcmFaultList { get; set; }
        public List<FaultModel> Last_Tgw2FaultList { get; set; }
    }

    public class FaultModel
    {
        public NodeId NodeId { get; set; } = new NodeId();
        public Identifier Identifier { get; set; } = new Identifier();
        public FaultStatus FaultStatus { get; set; } = new FaultStatus();
        public FaultExtendedData FaultExtendedData { get; set; } = new FaultExtendedData();
    }

    /// <summary>
    /// Inside FaultM, FaultModel uses this NodeId ahead of any NodeId from imported namespaces; it
    /// is distinct from the same-shaped classes in NodeModel and DifferentChassis.
    /// </summary>
    public class NodeId
    {
        public int Protocol { get; set; }
        public string Family { get; set; }
        public string Type { get; set; }
        public string Position { get; set; }
        public string Id { get; set; }
    }

    public class Identifier
    {
        public int HighByte { get; set; }
        public int MiddleByte { get; set; }
        public int FailureTypeByte { get; set; }
        public int SystemCategory { get; set; }
        public int ConsecutiveNumber { get; set; }
        public int FailureCategory { get; set; }
        public int FailureSubType { get; set; }
        public int FailureComponentIdentifier { get; set; }
        public string FailureComponentIdentifierDisplayValue { get; set; }
        public string Doid { get; set; }
        public string FailureName { get; set; }
        public string Discription { get; set; }
        /// <summary>
        /// These occurrence fields are display strings; FaultExtendedData holds typed, nullable
        /// versions, and nothing here keeps the two in step.
        /// </summary>
        public string FirstOccurence { get; set; }
        public string LastOccurence { get; set; }
        public string OccurenceCount { get; set; }

    }

    public class FaultStatus
    {
        /// <summary>
        /// The flags below are independent auto-properties, so setting StatusByte does not update
        /// them and they must be set alongside it.
        /// </summary>
        public int StatusByte { get; set; }
        public bool IsActive { get; set; }
        public bool IsInactive { get; set; }
        public bool IsInactiveHealed { get; set; }
        public bool IsVerifiedOk { get; set; }
        public bool IsUndefined { get; set; }
        public bool IsTestFailed { get; set; }
        public bool IsTestFailedThisOperationCycle { get; set; }
        public bool IsPendingDtc { get; set; }
        public bool IsConfirmedDtc { get; set; }
        public bool IsTestNotCompletedSinceLastClear { get; set; }
        public bool IsTestFailedSinceLastClear { get; set; }
        public bool IsTestNotCompletedThisOperationCycle { get; set; }
        public bool IsWarningIndicatorRequested { get; set; }
        public string StatusColor { get; set; }
        public string LampStatus { get; set; }
        public string LampColor { get; set; }
        public string Status { get; set; }

    }

    public class FaultExtendedData
    {
        /// <summary>
        /// Nullable, so null means the reply gave no value, which is distinct from
        /// DateTime.MinValue or zero.
        /// </summary>
        public DateTime? FirstOccurence { get; set; }
        public DateTime? LastOccurence { get; set; }
        public int? OccurenceCount { get; set; }
    }
}
