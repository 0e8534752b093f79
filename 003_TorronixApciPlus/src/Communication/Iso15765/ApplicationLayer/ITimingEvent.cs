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
        Nrc78Timeout
    }

    public delegate void TimeoutEvent(TimeoutInfo info);

    public interface ITimingEvent
    {
        event TimeoutEvent OnTimeout;
    }
}
