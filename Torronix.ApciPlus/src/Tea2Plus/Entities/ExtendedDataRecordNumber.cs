namespace Torronix.ApciPlus.Tea2Plus.Entities
{
    /// <summary>
    ///   Enumerator that specifies which type of extended data to retrieve, see ISO 14229-1, Annex E
    /// </summary>
    public enum ExtendedDataRecordNumber
    {
        /// <summary>
        /// Less occurences factor
        /// </summary>
        UtcTimestampDtcFirstFailed = 0x10,

        /// <summary>
        /// More occurences factor
        /// </summary>
        UtcTimestampDtcEveryTimeFailed = 0x11,

        /// <summary>
        /// Less occurences factor
        /// </summary>
        EngineHoursDtcFirstFailed = 0x12,


        /// <summary>
        /// More occurences factor
        /// </summary>
        EngineHoursDtcEveryTimeFailed = 0x13,

        /// <summary>
        ///   Number of times a Dtc most recently changed to the test failed state.
        /// </summary>
        OccurrenceCounter = 0x20,

        /// <summary>
        /// Incremented when a fault detection counter increases, decremented otherwise.
        /// </summary>
        FaultDetectionCounter = 0x30,
        /// <summary>
        /// Fault Detection Counter with highest value since last GlobalClear
        /// </summary>
        HighestFaultDetectionCounter = 0x31,

        /// <summary>
        /// Number of operation cycles since the last validated test failed.
        /// </summary>
        NumberOfOperationCyclesSinceLastValidatedTestFailed = 0x40,

        /// <summary>
        /// Number of (ECU) operation cycles where this error has been previously validated as failed
        /// </summary>
        NumberOfValidatedTestOperationsCyclesSinceLastValidatedTestFailed = 0x41,

        /// <summary>
        /// Number of operation cycles since the first validated test failed.
        /// </summary>
        NumberOfOperationCyclesSinceFirstValidatedTestFailed = 0x42,

        /// <summary>
        /// Number of operation cycles since last validated test failed.
        /// </summary>
        NumberOfValidatedTestPassedOperationCyclesSinceLastTestFailed = 0x43,

        /// <summary>
        /// Number of operation cycles since the last test(s) passed.
        /// </summary>
        NumberOperationCyclesWithTestFailed = 0x44,

        /// <summary>
        /// Number of concecutive cycles with Test Failed Status bit = 1
        /// </summary>
        NumberOfConsecutiveOperationCyclesWithTestFailed = 0x45,

        /// <summary>
        /// Number of warm-up cycles since last the fault was detected.
        /// </summary>
        NumberOfWarmUpCyclesSinceTheFaultWasLatestDetected = 0x46,

        /// <summary>
        /// Record numbers in this range hold on-board diagnostics counters.
        /// </summary>
        ObdFailureSpecificB1Counter = 0x90,

        ObdOccurenceCount = 0x91,

        /// <summary>
        /// All valid extended data records
        /// </summary>
        All = 0xFF,

        /// <summary>
        /// Other name of All.
        /// </summary>
        AllExtendedData = All
    }
}
