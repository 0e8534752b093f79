using System.Collections.Generic;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer.RequestPowertrainFreezeFrameData
{
    public class RequestParams : BaseRequestParams
    {
        /// <summary>
        /// Sent after the service identifier: pairs of parameter identifier (PID) and frame number.
        /// </summary>
        public byte[] Parameters;

        public override byte[] GetMessage(byte SI)
        {
            var message = new List<byte>();
            message.Add(SI);
            if (Parameters != null)
            {
                message.AddRange(Parameters);
            }
            return message.ToArray();
        }
    }

    public class ConfirmParams : BaseConfirmParams
    {
        /// <summary>
        /// Data holds the response after its service identifier.
        /// </summary>
        public ConfirmParams(AI ai, byte[] message, int length)
            : base(ai, (byte)ServiceIdentifier.RequestPowertrainFreezeFrameDataResponse, ApplicationLayerBase.Result.Positive, null)
        {
            Data = new byte[length - 1];
            System.Array.Copy(message, 1, Data, 0, length - 1);
        }

        public byte[] Data { get; private set; }
    }
}
