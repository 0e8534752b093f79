/*
 * Defines the hardware-status request, which is a bare 10-byte header, and its reply. The reply is
 * the header followed by an opaque block of client info bytes, whose size is whatever the header
 * length leaves over. The reply can be built from a byte array for sending or decoded from a
 * receive buffer at an offset. In both cases GetMessageBytes recomputes Length from the info block
 * before writing.
 */
using Torronix.ApciPlus.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torronix.Vocom2Rp1210Client
{
    public class GetHardwareStatusSend : Rp1210Message
    {
        public GetHardwareStatusSend(int clientId)
            : base(10, clientId, Rp1210StreamCommand.GetHardwareStatus)
        {
        }

        public GetHardwareStatusSend(int length, int clientId, Rp1210StreamCommand cmd, byte[] data)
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

        public override string ToString()
        {
            return string.Format("Send: {0}",
                base.ToString());
        }
    }


    public class GetHardwareStatusReturn : Rp1210Message
    {
        public GetHardwareStatusReturn(int clientId, byte[] clientInfo)
            : base(10 + clientInfo.Length, clientId, Rp1210StreamCommand.GetHardwareStatus)
        {
            ClientInfo = clientInfo;
        }

        public GetHardwareStatusReturn(int length, int clientId, Rp1210StreamCommand cmd, byte[] data, int startIndex = 0)
            : base(length, clientId, cmd)
        {
            // Rejects a length shorter than the header or one that runs past the end of the
            // buffer. For example, length 74 at startIndex 0 needs at least 74 bytes in data and
            // yields 64 info bytes.
            if (length < 10 || startIndex < 0 || length > data.Length - startIndex)
                throw new ArgumentOutOfRangeException(nameof(length));

            ClientInfo = new byte[length - 10];

            Array.Copy(data, 10 + startIndex, ClientInfo, 0, length - 10);
        }

        public byte[] ClientInfo { get; set; }

        public override byte[] GetMessageBytes()
        {
            // ClientInfo has a public setter, so Length is recomputed here to keep the header in
            // step with a replaced block.
            Length = 10 + ClientInfo.Length;
            var data = new List<byte>();

            AddBaseBytes(data);
            data.AddRange(ClientInfo);

            if (Length != data.Count) throw new Exception("Mismatch in Length! Why???");

            return data.ToArray();
        }

        public override string ToString()
        {
            return string.Format("Receive:{1}, ClientInfo={0}",
                new FormattedArray<byte>("{0:X2}", ClientInfo), base.ToString());
        }
    }
}
