namespace Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer
{
    /// <summary>
    /// Reason given with a timeout event; not every value is a failure, e.g. OkToSendNextMessage.
    /// </summary>
    public enum TimeoutType
    {
        MessageNotSentAfterRetries,
        NoResponseAfterRetries,
        OkToSendNextMessage,
        DontKnow,
        ErrorNetworkLayerMissedConfirm,
        ErrorNetworkLayerMissedIndicationAfterFF,
        ErrorNetworkLayer,
        ErrorInServerResponseMessageDataFormat,
        ConnectionClosed,
        /// <summary>
        /// Set when waiting after a "response pending" reply (code 0x78) runs out of time.
        /// </summary>
        Nrc78Timeout,
        /// <summary>
        /// No timeout.
        /// </summary>
        None,
        Unspecified,
        /// <summary>
        /// No response within the application layer timing (P2, or P2 extended after 0x78).
        /// </summary>
        Application,
        /// <summary>
        /// A functional request ended with its P2 window; it is not a failure.
        /// </summary>
        P2Timeout,
        P2Star_ApplicationLayerTimingParametersTiming,
        P3_ApplicationLayerTimingParametersTiming,
        NoNetLayerConfirmation,
        NobodyTransmittingFrames,
        NetworkLayerError,
        IndicationError,
        MessageDataFormatError,
        InvalidMessageFromPeer,
        ResponseFromHigherlayerNotReceived,
        InternalError,
        /// <summary>
        /// The request handler could not be reserved for sending.
        /// </summary>
        Reservation
    }

    public delegate void TimeoutEvent(TimeoutInfo info);

    public interface ITimingEvent
    {
        event TimeoutEvent OnTimeout;
    }
}
