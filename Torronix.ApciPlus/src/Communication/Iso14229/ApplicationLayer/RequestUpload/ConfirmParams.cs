/*
 * Positive upload response holder with a fixed response identifier, positive result and no
 * sub-function; MaxNumberOfBlockLength stays zero until the caller sets it.
 */
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.RequestUpload
{
    public class ConfirmParams : BaseConfirmParams
    {
        private long maxNumberOfBlockLength;



        public ConfirmParams(AI ai)
            : base(ai, (byte)ServiceIdentifier.RequestUploadResponse, Result.Positive, null)
        {

        }

        public long MaxNumberOfBlockLength
        {
            get { return maxNumberOfBlockLength; }
            set { maxNumberOfBlockLength = value; }
        }


    }
}
