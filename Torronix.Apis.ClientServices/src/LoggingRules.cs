namespace Torronix.Apis.ClientServices
{
    // Logging rules for calls to external services
    public enum LoggingRules
    {
        // NAMS initial request / finished time period
        LR_EXT_NAMS_START,
        /// <summary>
        /// Each START is written before a call and each FINISH after it, so the gap between them
        /// times the call.
        /// </summary>
        LR_EXT_NAMS_FINISH,
        // Product History initial request / finished time period
        LR_EXT_PHS_START,
        LR_EXT_PHS_FINISH,
        // Baldo initial request / finished time period
        LR_EXT_BALDO_START,
        LR_EXT_BALDO_FINISH,
    }
}
