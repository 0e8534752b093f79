/*
 * One network layer message (service data unit): its message type, addressing and data, plus the
 * padding choice and address converter used for the frames it is sent in.
 */
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Handlers.Iso15765.NetworkLayer.LocalHandler
{
    internal class N_SDU
    {
        public N_SDU(MessageType messageType, AI ai, byte[] messageData, uint length, bool usePadding, IIso15765AddressConverter converter)
        {
            this.MessageType = messageType;
            this.AI = ai;
            this.MessageData = messageData;
            this.Length = length;
            this.UsePadding = usePadding;
            this.Converter = converter;
        }

        public MessageType MessageType { get; private set; }

        public AI AI { get; private set; }

        public byte[] MessageData { get; private set; }

        public uint Length { get; private set; }

        public bool UsePadding { get; private set; }

        public IIso15765AddressConverter Converter { get; private set; }
    }
}
