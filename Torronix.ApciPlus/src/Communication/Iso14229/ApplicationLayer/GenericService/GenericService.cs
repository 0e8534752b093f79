/*
 * Parameters for a service with no dedicated encoding. The request is SI followed by the caller's
 * raw bytes, and the confirmation carries raw response bytes in GenericData.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Utilities;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.GenericService
{
    public class RequestParams : BaseRequestParams
    {
        public byte[] GenericMessage;

        /// <summary>
        /// GenericMessage must not be null. Its first byte is treated as the sub-function and gets
        /// the top bit when SuppressPositiveResponse is set, so { 0x01, 0xAA } becomes SI 81 AA.
        /// </summary>
        public override byte[] GetMessage(byte SI)
        {
            byte[] message = new byte[1 + GenericMessage.Length];
            message[0] = SI;
            GenericMessage.CopyTo(message, 1);
            if (SuppressPositiveResponse)
            {
                message[1] = (byte)(message[1] | 0x80);
            }
            return message;
        }
    }

    public class ConfirmParams : BaseConfirmParams
    {
        public byte[] GenericData { get; set; }

        public ConfirmParams(AI ai, byte si, Result result, byte? subFunction)
            : base(ai, si, result, subFunction)
        {
        }
    }
}
