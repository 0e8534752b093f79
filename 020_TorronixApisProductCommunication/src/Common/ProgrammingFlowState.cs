namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
    /// <summary>
    /// States of the programming flow.
    /// </summary>
    internal enum ProgrammingFlowState
    {
        /// <summary>
        /// The numbers are explicit, so reordering the members does not change stored or compared
        /// values.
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
        Undefined = 14,
        None = 15,
        KeyCyclingProgramNodes = 16,
        KeyCyclingNodeReader = 17,
        KeyCyclingReportProgramming = 18,
        KeyCyclingDtcPostCondition = 19,
        ReconnectWithValidation = 20
    }
}
