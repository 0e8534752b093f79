/*
 * Parameters for ReadDataByIdentifier. The request is SI followed by each data identifier, and the
 * confirmation keeps the returned record bytes in DataRecord.
 */
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Utilities;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
#pragma warning disable 1591 	// disable the warning about not having comments in the planned code

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.ReadDataByIdentifier
{
    public class RequestParams : BaseRequestParams
    {
        public ushort[] DataIdentifier;

        public override byte[] GetMessage(byte SI)
        {
            List<byte> message = new List<byte>();
            message.Add(SI);
            // Each identifier is written high byte first, so { 0xF190, 0x0102 } gives SI F1 90 01
            // 02. DataIdentifier must not be null.
            foreach (ushort i in DataIdentifier) { message.Add((byte)(i >> 8)); message.Add((byte)(i & 0xff)); }
            return message.ToArray();
        }
    }

    public class ConfirmParams : BaseConfirmParams
    {
        public ConfirmParams(AI ai)
            : base(ai, (byte)ServiceIdentifier.ReadDataByIdentifier + 0x40, ApplicationLayerBase.Result.Positive, null)
        {
        }

        public byte[] DataRecord { get; set; }
    }
}
