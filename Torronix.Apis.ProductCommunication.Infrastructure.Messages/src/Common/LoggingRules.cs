namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
    /// <summary>
    /// Defines the logging rules.
    /// </summary>
    public enum LoggingRules
    {
        /// <summary>
        /// Used when logging the start of a request within the product communication service, where the duration
        /// of this request then provides the overall service time (to be further split via the below rules).
        /// </summary>
        LR_PERF_START = 0,
        /// <summary>
        /// Same as above, but when the request is finished.
        /// </summary>
        LR_PERF_FINISH = 1,
        /// <summary>
        /// Used when logging the start of a request being issued to an adapter.
        /// </summary>
        LR_PERF_REQ_START = 2,
        /// <summary>
        /// Used when reporting progress during a performance intensive task or loop, 
        /// i.e. when adapter is communicating on the bus.
        /// </summary>
        LR_PERF_REQ_PROGRESS = 3,
        /// <summary>
        /// Used when finishing a request of any type, e.g. diagnostic or programming request.
        /// Indicates command returned regardless of answer, i.e. no indication of adapter software performance is provided
        /// with this rule.
        /// </summary>
        LR_PERF_REQ_FINISH = 4,
        /// <summary>
        /// Used when an error is encountered during or after a request.
        /// </summary>
        LR_PERF_REQ_ERROR = 5,
        /// <summary>
        /// Used when logging the start of an adapter request.
        /// </summary>
        LR_PERF_ADAPTER_START = 6,
        /// <summary>
        /// Adapter performance intensive loop, same as #LR_PERF_REQ_PROGRESS, but specialized meaning here being:
        /// Bus communication number x.
        /// </summary>
        LR_PERF_ADAPTER_PROGRESS = 7,
        /// <summary>
        /// Used when an adapter command is completed, i.e. LPDU received.
        /// </summary>
        LR_PERF_ADAPTER_FINISH = 8,
        /// <summary>
        /// Used when logging the start of a state machine execution.
        /// </summary>
        LR_PERF_STATE_START = 9,
        /// <summary>
        /// Used when logging the finish of a state machine execution.
        /// </summary>
        LR_PERF_STATE_FINISH = 10,
        /// <summary>
        /// Used when logging the request to the C-API adapter layer from the product communication service.
        /// </summary>
        LR_EXT_CLIENTADAPTER_START = 11,
        /// <summary>
        /// Used when logging the finish of a request to the C-API adapter layer from the product communication service.
        /// </summary>
        LR_EXT_CLIENTADAPTER_FINISH = 12,
        /// <summary>
        /// Used when logging the request to the external WCF client layer from the client application/service.
        /// </summary>
        LR_EXT_CLIENTSERVICE_START = 13,
        /// <summary>
        /// Used when logging the finish of a request to the external WCF client layer from the client application/service.
        /// </summary>
        LR_EXT_CLIENTSERVICE_FINISH = 14,
        /// <summary>
        /// Used when logging the start of a request to the external APCI layer from the product communication service.
        /// </summary>
        LR_EXT_APCI_START = 15,
        /// <summary>
        /// Used when logging the finish of request to the external APCI layer from the product communication service.
        /// </summary>
        LR_EXT_APCI_FINISH = 16,
        /// <summary>
        /// Tags written in front of trace lines by the adapters and the schedulers, so that the lines of one
        /// kind of event can be filtered out of the log.
        /// </summary>
        APCI_ONLINE_EXTERNAL_API_CALL = 17,
        APCI_ONLINE_EXTERNAL_API_CALL_RESPONSE = 18,
        ActivityCompleted = 19,
        ActivityProgress = 20,
        ActivityStarted = 21,
        ApciCompleted = 22,
        ApciError = 23,
        ApciEvents = 24,
        ApciExecution = 25,
        ApciMethod = 26,
        ApciProgress = 27,
        ApciSubscribing = 28,
        ApiDetails = 29,
        ApiFinished = 30,
        ApiProgress = 31,
        Begin = 32,
        CommonLogCode = 33,
        Completed = 34,
        Completion = 35,
        DebugHigh = 36,
        DebugLow = 37,
        DebugMedium = 38,
        Device = 39,
        End = 40,
        Error = 41,
        ErrorLogCode = 42,
        EverythingOperationFlow = 43,
        ExcelDebugger = 44,
        Exceptions = 45,
        ExecutionCompleted = 46,
        ExecutionStarted = 47,
        Failed = 48,
        FlowEndsWithErrorResponse = 49,
        Functions = 50,
        HAND_IN_TO_APCIONLINE_API = 51,
        HAND_OUT_FROM_APCIONLINE_API = 52,
        IN = 53,
        ISO15765 = 54,
        Information = 55,
        J1587 = 56,
        LOG17 = 57,
        LOG19 = 58,
        LifeCycle = 59,
        LocalCommand = 60,
        MessageFlow = 61,
        NodeProgress = 62,
        OUT = 63,
        ObjectState = 64,
        Out = 65,
        PRODUCT_PROGRAMMING = 66,
        ParameterRequest = 67,
        ParameterRequestCompleted = 68,
        ParameterResult = 69,
        Percentage = 70,
        PerfEnd = 71,
        PerfProgress = 72,
        PerfStart = 73,
        PrimaryPlatformState = 74,
        Progress = 75,
        ProtocolResult = 76,
        ProtocolRules = 77,
        RequestEnd = 78,
        RequestStart = 79,
        Requests = 80,
        ResourceLoot = 81,
        ResourceRelease = 82,
        ResourceUsage = 83,
        Scheduled = 84,
        Scheduling = 85,
        SendSourceAdapter = 86,
        SequenceDiagram1 = 87,
        SequenceDiagram2 = 88,
        ServiceCallCompleted = 89,
        ServiceCallStarted = 90,
        ServicesProperties = 91,
        ServicesPropertiesOk = 92,
        Started = 93,
        StateContext = 94,
        StateEntering = 95,
        StateExiting = 96,
        TraceError = 97,
        TraceInfo = 98,
        TraceWarning = 99,
        VEHICLE_STATUS_DTC = 100
    }
}
