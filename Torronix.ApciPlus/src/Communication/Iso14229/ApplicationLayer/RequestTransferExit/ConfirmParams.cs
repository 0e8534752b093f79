/*
 * Positive transfer-exit response holder: identifier, positive result and missing sub-function are
 * fixed, and Data is left for the caller to set.
 */
using Torronix.ApciPlus.Utilities;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.RequestTransferExit
{
    public class ConfirmParams : BaseConfirmParams
    {
        public ConfirmParams(AI ai)
            : base(ai, (byte)ServiceIdentifier.RequestTransferExitResponse, Result.Positive, null)
        {
        }

        public byte[] Data
        {
            get;
            set;
        }
    }
}
