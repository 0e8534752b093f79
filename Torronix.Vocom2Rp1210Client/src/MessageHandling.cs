/*
 * Covers the message traffic of a client. SendMessageSend carries an outgoing payload behind the
 * 10-byte header, SendMessageReturn decodes the 4-byte status that follows the header in the
 * reply, and ReadMessageReturn holds a received message as raw bytes after the header. Payloads
 * are kept as opaque byte arrays, and the two payload-carrying types recompute Length as header
 * plus payload in GetMessageBytes. Text forms show at most the first 20 payload bytes so that log
 * lines stay short.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Utilities;

namespace Torronix.Vocom2Rp1210Client
{
    public class SendMessageSend : Rp1210Message
    {
        public SendMessageSend(int clientId, byte[] messageData)
            : base(10 + messageData.Length, clientId, Rp1210StreamCommand.SendMessage)
        {
            MessageData = messageData;
        }

        public SendMessageSend(int length, int clientId, Rp1210StreamCommand cmd, byte[] data)
            : base(length, clientId, cmd)
        {
            // Copies everything after the 10 header bytes, counting from index 0, so the array
            // must contain just this message. The length argument is not used for sizing.
            MessageData = new byte[data.Length - 10];

            Array.Copy(data, 10, MessageData, 0, data.Length - 10);
        }

        public byte[] MessageData { get; set; }

        public override byte[] GetMessageBytes()
        {
            Length = 10 + MessageData.Length;
            var data = new List<byte>();

            AddBaseBytes(data);
            data.AddRange(MessageData);

            if (Length != data.Count) throw new Exception("Mismatch in Length! Why???");

            return data.ToArray();
        }

        public override string ToString()
        {
            return string.Format("[Send:{1}, MessageData={0}]", new FormattedArray<byte>("{0:X2}", MessageData, Math.Min(MessageData.Length, 20)),
                base.ToString());
        }
    }


    public class SendMessageReturn : Rp1210Message
    {
        public SendMessageReturn(int length, int clientId, Rp1210StreamCommand cmd, byte[] data, int startIndex)
            : base(length, clientId, cmd)
        {
            // Reads the status that follows the header without checking length against the buffer.
            // The caller has to make sure that 14 bytes are present from startIndex.
            ReturnValue = (int)BitConverterEx.ToUInt64BigEndian(data, 10 + startIndex, 4);
        }

        public int ReturnValue { get; set; }

        public override byte[] GetMessageBytes()
        {
            return new byte[0];
        }

        public override string ToString()
        {
            return string.Format("Received {1}, ReturnValue: {0}", ReturnValue, base.ToString());
        }
    }


    public class ReadMessageReturn : Rp1210Message
    {
        public ReadMessageReturn(int clientId, byte[] apiMessage)
            : base(10 + apiMessage.Length, clientId, Rp1210StreamCommand.ReadMessage)
        {
            ApiMessage = apiMessage;
        }


        public ReadMessageReturn(int length, int clientId, Rp1210StreamCommand command, byte[] data, int startIndex = 0)
            : base(length, clientId, command)
        {
            // Applies the same bounds rule as the other decoders: the message must be at least the
            // header and must end inside data. A 30-byte message yields a 20-byte ApiMessage taken
            // from startIndex + 10.
            if (length < 10 || startIndex < 0 || length > data.Length - startIndex)
                throw new ArgumentOutOfRangeException(nameof(length));

            ApiMessage = new byte[length - 10];

            Array.Copy(data, 10 + startIndex, ApiMessage, 0, length - 10);

            var messageAndProtocol = new FormattedArray<byte>("{0:X2}",
                ApiMessage, Math.Min(ApiMessage.Length, 20));
            Log.Private.Debug($"ReadMessage Data: {messageAndProtocol}");
        }

        public byte[] ApiMessage { get; set; }

        public override byte[] GetMessageBytes()
        {
            Length = (10 + ApiMessage.Length);
            var data = new List<byte>();

            AddBaseBytes(data);
            data.AddRange(ApiMessage);

            if (Length != data.Count) new Exception("Mismatch in Length! Why???");

            return data.ToArray();
        }


        public override string ToString()
        {
            return string.Format("Receive:{1}, message: {0}",
                new FormattedArray<byte>("{0:X2}", ApiMessage, Math.Min(ApiMessage.Length, 20)),
                base.ToString());
        }
    }
}
