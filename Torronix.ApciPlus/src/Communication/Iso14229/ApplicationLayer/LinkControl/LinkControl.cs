/*
 * Parameters for LinkControl. RequestParams encodes the control type plus whatever that type needs
 * after it. ConfirmParams reads the echoed control type from a response or takes it from the
 * caller.
 */
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Utilities;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
#pragma warning disable 1591 	// disable the warning about not having comments in the planned code

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.LinkControl
{
    public class RequestParams : BaseRequestParams
    {
        public byte LinkControlType;
        public int BaudrateIdentifier;
        public byte[] proprietaryData;

        public override byte[] GetMessage(byte SI)
        {
            List<byte> message = new List<byte>();
            message.Add(SI);
            if (SuppressPositiveResponse)
            {
                message.Add((byte)(LinkControlType | 0x80));
            }
            else
            {
                message.Add(LinkControlType);
            }
            // The switch tests LinkControlType without the suppress bit, which is only added to
            // the byte already written.
            switch (LinkControlType)
            {
                // Only the low byte of BaudrateIdentifier is sent.
                case 0x01:
                    message.Add((byte)BaudrateIdentifier);
                    break;
                // Passes BaudrateIdentifier, widened to ulong, to AddBytesToListBigEndian with a
                // byte count of 3.
                case 0x02:
                    message.AddBytesToListBigEndian((ulong)BaudrateIdentifier, 3);
                    break;
                case 0x03:
                    break;			// No additional parameter => break here
                default:
                    // Any other type gets proprietaryData appended only when the type lies in
                    // 0x40..0x7E and the data is non-null. Otherwise only SI and the type are
                    // sent.
                    if (LinkControlType >= 0x40 && LinkControlType <= 0x7E && proprietaryData != null)
                    {
                        message.AddRange(proprietaryData);
                    }
                    break;
            }
            return message.ToArray();
        }
    }

    public class ConfirmParams : BaseConfirmParams
    {
        /// <summary>
        /// Requires at least two bytes and takes the control type from index 1.
        /// </summary>
        public ConfirmParams(AI ai, byte[] message, int length)
            : base(ai, (byte)ServiceIdentifier.LinkControl + 0x40, ApplicationLayerBase.Result.Positive, null)
        {
            if (length < 2)
            {
                MessageTooShort(length, "ControlType");
            }
            SubFunction = message[1];
        }

        /// <summary>
        /// Builds a confirmation from a known result and sub-function without parsing any bytes.
        /// </summary>
        public ConfirmParams(AI ai, Result result, byte? subFunction)
            : base(ai, (byte)ServiceIdentifier.LinkControl + 0x40, result, subFunction)
        {
        }

        public byte LinkControlType { get { return SubFunction.GetValueOrDefault(); } set { SubFunction = value; } }

    }
}
