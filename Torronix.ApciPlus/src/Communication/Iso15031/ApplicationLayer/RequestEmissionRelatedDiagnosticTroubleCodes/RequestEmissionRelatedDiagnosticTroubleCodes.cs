using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer.RequestEmissionRelatedDiagnosticTroubleCodes
{
    public class RequestParams : BaseRequestParams
    {
        /// <summary>
        /// The request is the service identifier alone.
        /// </summary>
        public override byte[] GetMessage(byte SI)
        {
            return new byte[] { SI };
        }
    }

    public class ConfirmParams : BaseConfirmParams
    {
        /// <summary>
        /// Data holds the response after its service identifier.
        /// </summary>
        public ConfirmParams(AI ai, byte[] message, int length)
            : base(ai, (byte)ServiceIdentifier.RequestEmissionRelatedDiagnosticTroubleCodesResponse, ApplicationLayerBase.Result.Positive, null)
        {
            Data = new byte[length - 1];
            System.Array.Copy(message, 1, Data, 0, length - 1);
        }

        public byte[] Data { get; private set; }
    }
}
