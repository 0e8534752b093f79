/*
 * Holds the reply to a sent command: the 10-byte header, a 4-byte big-endian return value, and
 * then the command buffer as the adapter returned it. Rp1210OnTcpIp.SendCommand copies that buffer
 * back into the caller's array and returns ReturnValue as its result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Utilities;

namespace Torronix.Vocom2Rp1210Client
{
    public class SendCommandReturn : Rp1210Message
    {
        public SendCommandReturn(int clientId, int returnValue, byte[] clientCommand)
            : base(14 + clientCommand.Length, clientId, Rp1210StreamCommand.SendCommand)
        {
            ReturnValue = returnValue;
            ClientCommand = clientCommand;
        }

        public SendCommandReturn(int length, int clientId, Rp1210StreamCommand command, byte[] data, int startIndex = 0)
            : base(length, clientId, command)
        {
            // With length 14 the reply carries no command bytes and ClientCommand is empty. Larger
            // lengths copy length - 14 bytes starting at startIndex + 14.
            if (length < 14 || startIndex < 0 || length > data.Length - startIndex)
                throw new ArgumentOutOfRangeException(nameof(length));

            ReturnValue = (int)BitConverterEx.ToUInt64BigEndian(data, 10 + startIndex, 4);

            ClientCommand = new byte[length - 14];

            Array.Copy(data, 14 + startIndex, ClientCommand, 0, length - 14);
        }

        public int ReturnValue { get; private set; }

        public byte[] ClientCommand { get; private set; }

        public override byte[] GetMessageBytes()
        {
            Length = 14 + ClientCommand.Length;
            var data = new List<byte>();

            AddBaseBytes(data);
            data.AddBytesToListBigEndian((ulong)ReturnValue, 4);
            data.AddRange(ClientCommand);

            if (Length != data.Count) throw new Exception("Mismatch in Length! Why???");

            return data.ToArray();
        }

        public override string ToString()
        {
            return string.Format("Receive:{2}, ReturnValue={0}, ClientCommand={1}",
                ReturnValue, new FormattedArray<byte>("{0:X2}", ClientCommand), base.ToString());
        }
    }
}
