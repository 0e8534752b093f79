namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
    /// <summary>
    /// Steps of a programming run, as reported in <see cref="ProgressResponse"/> and tracked by <see cref="ProgressStatus"/>.
    /// </summary>
    public enum ProgrammingState
    {
        /// <summary>
        /// No step is known; the state of a progress that is not tied to a programming step.
        /// </summary>
        Undefined,
        Initializing,
        CampaignRetrievalInProgress,
        DtcPreconditionCheck,
        PayloadDataCollectionInProgress,
        DownloadingFiles,
        SoftwareDownload,
        ReadingData,
        ReadingTransferableParameters,
        ReadingUnpackagedParameterState,
        CreatingProgrammingJobs,
        Running,
        ProgramNodes,
        KeyCycling,
        NodeReader,
        ReconnectWithValidationState,
        WriteTransferableParameters,
        WriteUnpackageParameters,
        ReportProgrammingChanges,
        DtcCleaning,
        DtcPostconditionCheck
    }
}
