/*
 * Carries the fields of a positive request file transfer reply. The constructor sets only the
 * response identifier, a positive result and no subfunction. The mode, maximum block length and
 * data format identifier keep their zero defaults until a caller assigns them.
 */
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.RequestFileTransfer
{
    /// <summary>
    /// Positive response to request file transfer, identifier 120.
    /// </summary>
    public class ConfirmParams : BaseConfirmParams
    {
        public ConfirmParams(AI ai)
            : base(ai, (byte)ServiceIdentifier.RequestFileTransferResponse, Result.Positive, null)
        {
        }

        public byte ModeOfOperation
        {
            get;
            set;
        }

        public ulong MaxNumberOfBlockLength
        {
            get;
            set;
        }

        public byte DataFormatIdentifier
        {
            get;
            set;
        }
    }
}
