/*
 * Parameters for the ControlDTCSetting service. RequestParams writes SI, the setting type and an
 * optional option record, and ConfirmParams reads the setting type back from a positive response.
 */
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Utilities;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
#pragma warning disable 1591 	// disable the warning about not having comments in the planned code

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.ControlDTCSetting
{
    public class RequestParams : BaseRequestParams
    {
        private byte dtcSettingType = 0;
        private byte[] controlOptionRecord = null;

        public override byte[] GetMessage(byte SI)
        {
            List<byte> message = new List<byte>();
            message.Add(SI);
            message.Add(dtcSettingType);
            // The record is appended only when it is non-null, non-empty and its first byte is
            // nonzero. A record that starts with 0x00 is dropped whole, so { 0x00, 0x12 } yields
            // just SI and the setting type.
            if (controlOptionRecord != null && controlOptionRecord.Length > 0 && controlOptionRecord[0] != 0)
            {
                message.AddRange(controlOptionRecord);
            }
            return message.ToArray();
        }

        public byte DTCSettingType { get { return dtcSettingType; } set { dtcSettingType = value; } }
        public byte[] ControlOptionRecord { get { return controlOptionRecord; } set { controlOptionRecord = value; } }
    }

    public class ConfirmParams : BaseConfirmParams
    {
        /// <summary>
        /// The positive-response SI is the service identifier plus 0x40. With fewer than two bytes,
        /// MessageTooShort throws before index 1 is read.
        /// </summary>
        public ConfirmParams(AI ai, byte[] message, int length)
            : base(ai, (byte)ServiceIdentifier.ControlDTCSetting + 0x40, ApplicationLayerBase.Result.Positive, null)
        {
            if (length < 2)
            {
                MessageTooShort(length, "DTCSettingType");
            }
            SubFunction = message[1];
        }

        /// <summary>
        /// Reads and writes SubFunction, giving 0 when it is null.
        /// </summary>
        public byte DTCSettingType { get { return SubFunction.GetValueOrDefault(); } set { SubFunction = value; } }
    }
}
