/*
 * One message to send through a request handler: its addressing, the message bytes and their
 * length, whether the positive response is suppressed, and the timing the handler uses for it.
 */
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    internal class MessageRequest
    {
        public MessageRequest(MessageType messageType, AI ai, byte[] messageData, uint length, bool suppressPositiveAnswer, TimingParameters timing)
        {
            this.MessageType = messageType;
            this.AI = ai;
            this.MessageData = messageData;
            this.Length = length;
            this.SuppressPositiveAnswer = suppressPositiveAnswer;
            this.Timing = timing;
        }

        public MessageType MessageType { get; private set; }

        public AI AI { get; private set; }

        public byte[] MessageData { get; private set; }

        public uint Length { get; private set; }

        public bool SuppressPositiveAnswer { get; private set; }

        public TimingParameters Timing { get; private set; }

        public override string ToString()
        {
            return string.Format("Request {0}, {1} bytes", this.AI, this.Length);
        }
    }
}
