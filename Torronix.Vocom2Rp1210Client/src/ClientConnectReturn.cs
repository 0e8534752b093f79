/*
 * Models the adapter's answer to a client connect, which is the 10-byte common header followed by
 * a 4-byte big-endian return value, 14 bytes in all. One constructor builds it for sending and the
 * other decodes it from a receive buffer. GetMessageBytes turns either form back into bytes.
 */
using Torronix.ApciPlus.Utilities;
using System;
using System.Collections.Generic;

namespace Torronix.Vocom2Rp1210Client
{
    public class ClientConnectReturn : Rp1210Message
    {
        public ClientConnectReturn(int clientId, int returnValue)
            : base(14, clientId, Rp1210StreamCommand.ClientConnect)
        {
            ReturnValue = returnValue;
        }

        public ClientConnectReturn(int length, int clientId, Rp1210StreamCommand cmd, byte[] data, int startIndex = 0)
            : base(length, clientId, cmd)
        {
            // The value sits right after the header, so with startIndex 6 it is read from bytes 16
            // to 19. The cast keeps the low 32 bits, which turns a wire value of FFFFFFFF into -1.
            ReturnValue = (int)BitConverterEx.ToUInt64BigEndian(data, 10 + startIndex, 4);
        }

        public int ReturnValue { get; private set; }

        public override byte[] GetMessageBytes()
        {
            // Command and Length are forced to their fixed values before the header is written, so
            // even a decoded instance serializes as a 14-byte connect return.
            Command = Rp1210StreamCommand.ClientConnect;
            Length = 14;
            var data = new List<byte>();

            AddBaseBytes(data);
            data.AddBytesToListBigEndian((ulong)ReturnValue, 4);

            if (Length != data.Count) throw new Exception("Mismatch in Length! Why???");

            return data.ToArray();
        }

        public override string ToString()
        {
            return string.Format("[Receive:{1}, ReturnValue={0}]",
                ReturnValue, base.ToString());
        }
    }
}
