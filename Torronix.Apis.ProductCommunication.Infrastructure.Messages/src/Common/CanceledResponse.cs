using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
    /// <summary>
    /// Used to identify when a request or response has been canceled
    /// </summary>
    internal class CanceledResponse : ResponseBase
    {
        /// <summary>
        /// Has no public setter and no constructor, so it stays at Unknown (0) unless set from
        /// inside this class.
        /// </summary>
        public CancelationReason Reason { get; private set; }
    }
}
