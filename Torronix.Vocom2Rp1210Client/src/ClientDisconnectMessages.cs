/*
 * Carries the disconnect request and its reply, each of which is the bare 10-byte common header
 * with no payload. The send form is built from a client id. The reply constructor takes the
 * received buffer and position but reads nothing from them, because everything it holds comes
 * through the header fields passed to the base.
 */
using Torronix.ApciPlus.Utilities;
using System;
using System.Collections.Generic;

namespace Torronix.Vocom2Rp1210Client
{
    public class ClientDisconnectSend : Rp1210Message
    {
        public ClientDisconnectSend(int clientId)
            : base(10, clientId, Rp1210StreamCommand.ClientDisconnect)
        {
        }

        public ClientDisconnectSend(int length, int clientId, Rp1210StreamCommand cmd, byte[] data)
            : base(length, clientId, cmd)
        {
        }

        public override byte[] GetMessageBytes()
        {
            var data = new List<byte>();

            AddBaseBytes(data);

            // The header alone must come to 10 bytes. Any other count means Length and
            // AddBaseBytes disagree, and the message is refused with an exception.
            if (Length != data.Count) throw new Exception("Mismatch in Length! Why???");

            return data.ToArray();
        }

        public override string ToString()
        {
            return string.Format("[Send: {0}]",
                base.ToString());
        }
    }


    public class ClientDisconnectReturn : Rp1210Message
    {
        public ClientDisconnectReturn(int length, int clientId, Rp1210StreamCommand cmd,
            byte[] receivedData, int currentIndex)
            : base(length, clientId, cmd)
        {
        }

        public override byte[] GetMessageBytes()
        {
            var data = new List<byte>();
            AddBaseBytes(data);

            if (Length != data.Count) throw new Exception("Mismatch in Length! Why???");

            return data.ToArray();
        }
    }
}
