/*
 * Positive transfer data response holder with a fixed response identifier, positive result and no
 * sub-function; the caller fills the block counter and Data afterwards.
 */
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.TransferData
{
    public class ConfirmParams : BaseConfirmParams
    {
        public ConfirmParams(AI ai)
            : base(ai, (byte)ServiceIdentifier.TransferDataResponse, Result.Positive, null)
        {
        }

        public byte BlockSequenceCounter
        {
            get;
            set;
        }

        public byte[] Data
        {
            get;
            set;
        }
    }
}
