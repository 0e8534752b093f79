/*
 * Builds the request for the adapter's detailed version, which is only the 10-byte common header.
 * The decoding constructor takes the received bytes but needs nothing from them beyond the header
 * fields passed to the base.
 */
using Torronix.ApciPlus.Utilities;
using System;
using System.Collections.Generic;

namespace Torronix.Vocom2Rp1210Client
{
    public class ReadDetailedVersionSend : Rp1210Message
    {
        public ReadDetailedVersionSend(int clientId)
            : base(10, clientId, Rp1210StreamCommand.ReadDetailedVersion)
        {
        }

        public ReadDetailedVersionSend(int length, int clientId, Rp1210StreamCommand cmd, byte[] data)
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
}
