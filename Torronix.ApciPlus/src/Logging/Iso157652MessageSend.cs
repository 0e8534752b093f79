using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Logging
{
    /// <summary>
    /// Traffic log entry for a message handed to the ISO 15765-2 network layer, for example
    /// "REQ f1 PHYS 10 [22 f1 90]". A Transfer Data request (0x36) is shortened to its first two
    /// bytes when the log asks for truncation.
    /// </summary>
    internal class Iso157652MessageSend
    {
        private readonly AI ai;
        private readonly byte[] messageData;
        private readonly bool truncateTransferData;

        /// <summary>
        /// Truncates as the application log is set at the time of the request.
        /// </summary>
        internal Iso157652MessageSend(AI ai, byte[] messageData)
        {
            this.ai = ai;
            this.messageData = messageData;
            this.truncateTransferData = LogOffice.ApplicationLog.TruncateTransferDataRequests;
        }

        /// <summary>
        /// A copy of another entry that follows a given log's truncation setting.
        /// </summary>
        internal Iso157652MessageSend(Iso157652MessageSend other, bool truncateTransferData)
        {
            this.ai = other.ai;
            this.messageData = other.messageData;
            this.truncateTransferData = truncateTransferData;
        }

        public override string ToString()
        {
            return string.Format("REQ {0} {1}", ai, LogOffice.Filter(truncateTransferData, messageData, true, false));
        }
    }
}
