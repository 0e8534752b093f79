/*
 * Carries the fields of a positive request download reply. The constructor fixes the response
 * identifier with a positive result and no subfunction, so MaxNumberOfBlockLength stays zero until
 * a caller sets it.
 */
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.RequestDownload
{
    /// <summary>
    /// Positive response to request download, identifier 116.
    /// </summary>
    public class ConfirmParams : BaseConfirmParams
    {
        public ConfirmParams(AI ai)
            : base(ai, (byte)ServiceIdentifier.RequestDownloadResponse, Result.Positive, null)
        {

        }

        public ulong MaxNumberOfBlockLength
        {
            get;
            set;
        }
    }
}
