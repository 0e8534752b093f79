/*
 * Builds and reads DiagnosticSessionControl messages of ISO 14229. RequestParams turns the session
 * type into a two-byte request of service identifier and sub-function. ConfirmParams carries the
 * reply, whose service byte is the request identifier plus 0x40, and keeps the session type in the
 * base SubFunction.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Utilities;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
#pragma warning disable 1591 	// disable the warning about not having comments in the planned code

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.DiagnosticSessionControl
{
    public class RequestParams : BaseRequestParams
    {
        public byte Sessiontype;

        /// <summary>
        /// The request is two bytes, the service identifier and then the session type; SI comes
        /// from the caller rather than being fixed here.
        /// </summary>
        public override byte[] GetMessage(byte SI)
        {
            byte[] message = new byte[2];
            message[0] = SI;
            if (SuppressPositiveResponse)
            {
                // Bit 7 requests suppression of the positive reply. For example, session 0x03 is
                // sent as 0x83.
                message[1] = (byte)(Sessiontype | 0x80);
            }
            else
            {
                message[1] = Sessiontype;
            }
            return message;
        }
    }

    public class ConfirmParams : BaseConfirmParams
    {
        /// <summary>
        /// P2Server and P2ExtServer stay 0 unless set by the caller.
        /// </summary>
        public ConfirmParams(AI ai, Result result, byte? subFunction)
            : base(ai, (byte)ServiceIdentifier.DiagnosticSessionControl + 0x40, result, subFunction)
        {
        }

        /// <summary>
        /// The session type lives in the base SubFunction, so reading it when there is no
        /// sub-function gives 0.
        /// </summary>
        public byte Sessiontype { get { return SubFunction.GetValueOrDefault(); } set { SubFunction = value; } }
        public int P2Server { get; set; }
        public int P2ExtServer { get; set; }
    }
}
