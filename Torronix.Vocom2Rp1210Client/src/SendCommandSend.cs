/*
 * Builds the request that forwards a command to the adapter: the 10-byte header, the command
 * number as 2 big-endian bytes, and then the command buffer. It can also be rebuilt from received
 * bytes, which must start at index 0 and hold only this message.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Utilities;

namespace Torronix.Vocom2Rp1210Client
{
    public class SendCommandSend : Rp1210Message
    {
        public SendCommandSend(int clientId, int commandNr, byte[] clientCommand)
            : base(clientCommand.Length == 0 ? 0 : 12 + clientCommand.Length, clientId, Rp1210StreamCommand.SendCommand)
        {
            CommandNumber = commandNr;
            ClientCommand = clientCommand;
        }

        public SendCommandSend(int length, int clientId, Rp1210StreamCommand cmd, byte[] data)
            : base(length, clientId, cmd)
        {
            CommandNumber = (int)BitConverterEx.ToUInt64BigEndian(data, 10, 2);

            ClientCommand = new byte[data.Length - 12];

            Array.Copy(data, 12, ClientCommand, 0, data.Length - 12);
        }

        public int CommandNumber { get; private set; }

        public byte[] ClientCommand { get; private set; }

        public override byte[] GetMessageBytes()
        {
            Length = 12 + ClientCommand.Length;
            var data = new List<byte>();

            AddBaseBytes(data);
            data.AddBytesToListBigEndian((ulong)CommandNumber, 2);
            data.AddRange(ClientCommand);

            if (Length != data.Count) throw new Exception("Mismatch in Length! Why???");

            return data.ToArray();
        }

        public override string ToString()
        {
            return string.Format("Send: {2}, CommandNumber={0}, ClientCommand={1}",
                CommandNumber, new FormattedArray<byte>("{0:X2}", ClientCommand), base.ToString());
        }
    }
}
