/*
 * Pairs a parsed DoIP message with the IP address it came from. Both static creators run the bytes
 * through DoipMessageFactory and return null whenever the factory does. A caller therefore gets
 * either a typed message together with its sender, or nothing.
 */
using System.Net;

namespace Torronix.ApciPlus.DoIP.Iso13400.Messages
{
    internal class DoipReceivedMessage : IDoipReceivedMessage
    {
        internal DoipReceivedMessage(DoipMessageBase message, IPAddress ipAddress)
        {
            ResponseMessage = message;
            IpAddress = ipAddress;
        }

        /// <summary>
        /// Uses the whole array; a null data throws at data.Length before the factory is called.
        /// </summary>
        public static DoipReceivedMessage CreateDoipReceivedMessage(byte[] data, IPAddress address)
        {
            var doipData = DoipMessageFactory.CreateMessage(data, 0, (uint)data.Length);
            if (doipData == null)
            {
                return null;
            }

            return new DoipReceivedMessage(doipData, address);
        }

        public static DoipReceivedMessage CreateDoipReceivedMessage(byte[] data, uint startIndex, uint length, IPAddress address)
        {
            var doipData = DoipMessageFactory.CreateMessage(data, startIndex, length);
            if (doipData == null)
            {
                return null;
            }

            return new DoipReceivedMessage(doipData, address);
        }

        /// <summary>
        /// Read from the wrapped message's header, so it always matches ResponseMessage.
        /// </summary>
        public PayloadType PayloadType
        {
            get { return ResponseMessage.PayloadType; }
        }

        public IDoipMessageBase ResponseMessage { get; private set; }

        public IPAddress IpAddress { get; private set; }
    }
}
