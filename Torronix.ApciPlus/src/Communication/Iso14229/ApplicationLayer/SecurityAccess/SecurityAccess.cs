/*
 * Parameters for SecurityAccess. RequestParams sends the access type plus optional data.
 * ConfirmParams reads the echoed access type and any seed bytes that follow it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Utilities;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
#pragma warning disable 1591 	// disable the warning about not having comments in the planned code

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.SecurityAccess
{
    public class RequestParams : BaseRequestParams
    {
        public byte SecurityAccessType;
        public byte[] RequestData;

        public override byte[] GetMessage(byte SI)
        {
            List<byte> message = new List<byte>();
            message.Add(SI);
            message.Add(SecurityAccessType);
            // RequestData is appended only when non-null; an empty array adds nothing.
            if (RequestData != null) { message.AddRange(RequestData); }
            return message.ToArray();
        }
    }

    public class ConfirmParams : BaseConfirmParams
    {
        public byte SecurityAccessType { get; set; }
        public byte[] SecuritySeed { get; set; }

        /// <summary>
        /// Needs at least two bytes, and the echoed access type from index 1 goes into SubFunction.
        /// Bytes from index 2 up to length form the seed, so length 6 gives a four-byte seed. With
        /// exactly two bytes, SecuritySeed stays null.
        /// </summary>
        public ConfirmParams(AI ai, byte[] message, int length)
            : base(ai, (byte)ServiceIdentifier.SecurityAccess + 0x40, ApplicationLayerBase.Result.Positive, null)
        {
            if (length < 2)
            {
                MessageTooShort(length, "SecurityAccessType");
            }
            SubFunction = message[1];
            if (length > 2)
            {
                int seedLength = length - 2;
                SecuritySeed = new byte[seedLength];
                Array.Copy(message, 2, SecuritySeed, 0, seedLength);
            }
        }

        /// <summary>
        /// Built from a known result and sub-function, so SecuritySeed stays null.
        /// </summary>
        public ConfirmParams(AI ai, Result result, byte? subFunction)
            : base(ai, (byte)ServiceIdentifier.SecurityAccess + 0x40, result, subFunction)
        {
        }
    }
}
