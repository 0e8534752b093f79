/*
 * Encodes a transfer data request as identifier, block sequence counter, then the data block
 * unchanged; a null Data leaves a two-byte frame.
 */
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using System.Collections.Generic;


namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.TransferData
{
    public class RequestParams : BaseRequestParams
    {

        private byte sequenceCounter;
        
        private byte[] data;

        public byte BlockSequenceCounter
        {
            get { return sequenceCounter; }
            set { sequenceCounter = value; }
        }

        public byte[] Data
        {
            get { return data; }
            set { data = value; }
        }

        public override byte[] GetMessage(byte SI)
        {
            List<byte> message = new List<byte>();
            message.Add(SI);
            // The counter is sent as stored, and this class never advances it, so the caller must
            // set it for each block.
            message.Add(this.BlockSequenceCounter);
            if (this.Data != null)
            {
                message.AddRange(this.Data);
            }

            return message.ToArray();
        }
    }
}
