namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
    /// <summary>
    /// Reasons why a request or response was canceled.
    /// </summary>
    public enum CancelationReason
    {
        /// <summary>
        /// The values 1, 2 and 4 are single bits, while 0 means no reason is known.
        /// </summary>
        Unknown = 0,
        Timeout = 1,
        CommunicationFailure = 2,
        DataFailure = 4
    }
}
