/*
 * Builds a transfer-exit request as the identifier byte followed by Data unchanged; with Data null
 * the frame is the single identifier byte. The array is read only when GetMessage runs, so edits
 * made before then appear in the frame.
 */
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using System.Collections.Generic;

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.RequestTransferExit
{
    public class RequestParams : BaseRequestParams
    {

        private byte[] data;
        
        public byte[] Data
        {
            get { return data; }
            set { data = value; }
        }

        public override byte[] GetMessage(byte SI)
        {
            List<byte> message = new List<byte>();
            message.Add(SI);
            if (data != null)
            {
                message.AddRange(this.Data);
            }

            return message.ToArray();
        }
    }
}
