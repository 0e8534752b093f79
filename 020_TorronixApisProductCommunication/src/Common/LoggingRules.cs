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
        LR_EXT_APCI_FINISH = 16
    }
}
