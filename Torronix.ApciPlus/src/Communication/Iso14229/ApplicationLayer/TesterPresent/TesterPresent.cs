/*
 * Parameters for TesterPresent. The request is always SI followed by a zero byte. The confirmation
 * requires at least two bytes and keeps byte 1 as SubFunction.
 */
using Torronix.ApciPlus.Utilities;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
#pragma warning disable 1591 	// disable the warning about not having comments in the planned code

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.TesterPresent
{
    public class RequestParams : BaseRequestParams
    {
        public override byte[] GetMessage(byte SI)
        {
            // The sub-function byte is fixed at 0.
            return new byte[2] { SI, 0 };
        }
    }

    public class ConfirmParams : BaseConfirmParams
    {
        public ConfirmParams(AI ai, byte[] message, int length)
            : base(ai, (byte)ServiceIdentifier.TesterPresent + 0x40, ApplicationLayerBase.Result.Positive, null)
        {
            if (length < 2)
            {
                MessageTooShort(length, "zeroSubFunction");
            }
            SubFunction = message[1];
        }
    }
}
