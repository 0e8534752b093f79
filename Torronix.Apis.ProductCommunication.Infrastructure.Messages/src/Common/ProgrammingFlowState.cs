/*
 * Names the steps of the programming flow as integer enum values. Many later names are aliases
 * that share a value with an earlier step, so comparisons and switches treat them as one state.
 * Where an alias takes a slot in the numbering, that number stays unnamed, e.g. 21 and 30.
 */
namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
    /// <summary>
    /// States of the programming flow.
    /// </summary>
    internal enum ProgrammingFlowState
    {
        /// <summary>
        /// OrderSoftware is 0, the enum default, so an unassigned field or
        /// default(ProgrammingFlowState) reads as OrderSoftware or Idle, not as Undefined or None.
        /// </summary>
        OrderSoftware = 0,
        DtcPreconditionCheck = 1,
        ParallelState = 2,
        ReadUnpackaged = 3,
        ReadTransferables = 4,
        KeyCycling = 5,
        NodeReader = 6,
        SoftwareDownload = 7,
        ProgramNodes = 8,
        ReportProgrammingChange = 9,
        WriteTransferableParameters = 10,
        WriteUnpackageParameters = 11,
        DtcClearance = 12,
        DtcPostconditionCheck = 13,
        /// <summary>
        /// Undefined (14) and None (15) are separate values, so a check for one does not match the
        /// other.
        /// </summary>
        Undefined = 14,
        None = 15,
        KeyCyclingProgramNodes = 16,
        KeyCyclingNodeReader = 17,
        KeyCyclingReportProgramming = 18,
        KeyCyclingDtcPostCondition = 19,
        ReconnectWithValidation = 20,

        /// <summary>
        /// The names under which the flow factories register the states above.
        /// </summary>
        OrderSoftwareState = OrderSoftware,
        /// <summary>
        /// Each alias takes the value of the state it names, e.g. DtcPreconditionCheckState is 1.
        /// ToString on a shared value may return either name, and two case labels for one value do
        /// not compile.
        /// </summary>
        DtcPreconditionCheckState = DtcPreconditionCheck,
        ReadUnpackagedParametersState = ReadUnpackaged,
        NodeReaderState = NodeReader,
        ProgramNodeState = ProgramNodes,
        ReportProgrammingChangeState = ReportProgrammingChange,
        ReportProgrammingChanges = ReportProgrammingChange,
        WriteTransferableParametersState = WriteTransferableParameters,
        WriteUnpackageParametersState = WriteUnpackageParameters,
        DtcClearanceState = DtcClearance,
        DtcPostconditionCheckState = DtcPostconditionCheck,
        KeyCyclingStateProgramNode = KeyCyclingProgramNodes,
        KeyCyclingStateNodeReader = KeyCyclingNodeReader,
        KeyCyclingStateReportProgrammingChange = KeyCyclingReportProgramming,
        KeyCyclingStateDtcPostCondition = KeyCyclingDtcPostCondition,

        /// <summary>
        /// A new programming job starts here, which is where every flow factory begins.
        /// </summary>
        Idle = OrderSoftware,

        /// <summary>
        /// Further flow states that the states hand on to. Those set to a state above are that
        /// state under the name the handing state uses.
        /// </summary>
        Cancel = 22,
        Completed = 23,
        DataTransferComplete = 24,
        FinishedState = 25,
        ErrorState = 26,
        AbortFailed = 27,
        TechnicianRejectedNewEcu = 28,
        CampaignSolverState = 29,
        /// <summary>
        /// This is 11, equal to WriteUnpackageParameters and StartV5. The number 30 has no name, so
        /// Enum.IsDefined returns false for it.
        /// </summary>
        ParameterProgrammingState = WriteUnpackageParametersState,
        DownloadState = 31,
        ParallelStateSoftwareDownload = 32,
        ParallelStateReadUnpackageParameters = 33,
        ParallelStateSoftwareDownloadReadTransferableParameters = 34,
        TransferableParameters = 35,
        /// <summary>
        /// This equals 34 and is not a value of its own. The numbers 36 and 37 stay unnamed.
        /// </summary>
        ReportProgress = ParallelStateSoftwareDownloadReadTransferableParameters,
        WakeupState = WriteTransferableParametersState,
        FaultAwareState = 38,
        /// <summary>
        /// This shares 17 with KeyCyclingNodeReader, and 39 has no name.
        /// </summary>
        CustomersChoise = KeyCyclingStateNodeReader,
        Inform = 40,
        CreateSummaryMessages = 41,
        UpdateTea2Db = 42,
        UnlockTea2Database = 43,
        RollBackTea2Response = 44,
        Tea2RollbackState = 45,
        CancelRecoveryResponse = 46,
        CancelReprogrammingNodesResponse = 47,
        /// <summary>
        /// StartV5, KeyCyclingRequired and KeyCyclingRequiredEarlyFlash are 11, 9 and 18. That
        /// leaves 48 to 50 unnamed, and EarlyFlash goes on at 51.
        /// </summary>
        StartV5 = WriteUnpackageParametersState,
        KeyCyclingRequired = ReportProgrammingChangeState,
        KeyCyclingRequiredEarlyFlash = KeyCyclingStateReportProgrammingChange,
        EarlyFlash = 51,
        Tls = 52
    }
}
