/*
 * Parameters for ECUReset. The request is two bytes, SI and reset type. The confirmation takes its
 * sub-function straight from the caller instead of parsing a message.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Utilities;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
#pragma warning disable 1591 	// disable the warning about not having comments in the planned code

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.ECUReset
{
    public class RequestParams : BaseRequestParams
    {
        public byte ResetType;

        public override byte[] GetMessage(byte SI)
        {
            byte[] message = new byte[2];
            message[0] = SI;
            // Suppressing the positive response sets the top bit, so reset type 0x01 is sent as
            // 0x81.
            if (SuppressPositiveResponse)
            {
                message[1] = (byte)(ResetType | 0x80);
            }
            else
            {
                message[1] = ResetType;
            }
            return message;
        }
    }

    public class ConfirmParams : BaseConfirmParams
    {
        public ConfirmParams(AI ai, byte? subFunction)
            : base(ai, (byte)ServiceIdentifier.ECUReset + 0x40, ApplicationLayerBase.Result.Positive, subFunction)
        {
        }

        public byte ResetType { get { return SubFunction.GetValueOrDefault(); } set { SubFunction = value; } }
        /// <summary>
        /// Not set by the constructor, so it stays 0 until assigned.
        /// </summary>
        public byte PowerDownTime { get; set; }
    }
}
