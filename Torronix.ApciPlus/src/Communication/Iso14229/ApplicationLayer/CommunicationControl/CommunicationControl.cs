/*
 * Parameters for the CommunicationControl service. RequestParams encodes a three-byte request from
 * its control type and communication type, and ConfirmParams reads the control type echoed in a
 * positive response.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Utilities;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
#pragma warning disable 1591 	// disable the warning about not having comments in the planned code

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.CommunicationControl
{
    public class RequestParams : BaseRequestParams
    {
        private byte controlType;
        private CommunicationTypeParameter communicationType;

        /// <summary>
        /// Layout is SI, control type, communication type. With SuppressPositiveResponse the
        /// control type's top bit is set, so 0x03 is sent as 0x83.
        /// </summary>
        public override byte[] GetMessage(byte SI)
        {
            byte[] message = new byte[3];
            message[0] = SI;
            if (SuppressPositiveResponse)
            {
                message[1] = (byte)(controlType | 0x80);
            }
            else
            {
                message[1] = controlType;
            }
            message[2] = (byte)communicationType;

            return message;
        }

        /// <summary>
        /// Stored as a raw byte; the enum is cast on every get and set.
        /// </summary>
        public CommunicationControlSubFunction ControlType { get { return (CommunicationControlSubFunction)controlType; } set { controlType = (byte)value; } }
        public CommunicationTypeParameter CommunicationType { get { return communicationType; } set { communicationType = value; } }
    }

    public class ConfirmParams : BaseConfirmParams
    {
        /// <summary>
        /// The response SI is the service identifier plus 0x40. At least two bytes are needed
        /// because the control type is read from index 1.
        /// </summary>
        public ConfirmParams(AI ai, byte[] message, int length)
            : base(ai, (byte)ServiceIdentifier.CommunicationControl + 0x40, ApplicationLayerBase.Result.Positive, null)
        {
            if (length < 2)
            {
                MessageTooShort(length, "ControlType");
            }
            SubFunction = message[1];
        }

        /// <summary>
        /// Alias for SubFunction that returns 0 when SubFunction is null.
        /// </summary>
        public byte ControlType { get { return SubFunction.GetValueOrDefault(); } set { SubFunction = value; } }
    }
}
