/*
 * Encodes a routine control request as the identifier, the control type byte, the routine
 * identifier in two bytes via BitConverterEx, then the optional record verbatim when it is not
 * null.
 */
using System;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Utilities;


namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.RoutineControl
{
    public class RequestParams : BaseRequestParams
    {
        public RoutineControlType routineControlType;
        public UInt16 routineIdentifier;
        public byte[] routineControlOptionalRecord;

        public override byte[] GetMessage(byte SI)
        {
            List<byte> message = new List<byte>();
            message.Add(SI);
            // Only the low byte of the enum value is sent.
            message.Add((byte)routineControlType);
            BitConverterEx.AddBytesToListBigEndian(message, routineIdentifier, 2);
            if (routineControlOptionalRecord != null)
            {
                message.AddRange(routineControlOptionalRecord);
            }

            return message.ToArray();
        }
    }
}
