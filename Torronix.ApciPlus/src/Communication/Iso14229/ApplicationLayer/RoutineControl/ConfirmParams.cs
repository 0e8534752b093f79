/*
 * Holds a positive routine control response: the control type lives in the base sub-function, with
 * the routine identifier and status record beside it. The byte constructor fills all three from a
 * raw frame, bounded by length.
 */
using System;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.RoutineControl
{
    public class ConfirmParams : BaseConfirmParams
    {
        
        public RoutineControlType routineControlType
        {
            // A missing sub-function reads as value 0 cast to the enum.
            get { return (RoutineControlType)this.SubFunction.GetValueOrDefault(); }
        }
        
        public UInt16 routineIdentifier
        {
            get;
            set;
        }

        public byte[] routineStatusRecord
        {
            get;
            set;
        }

        public ConfirmParams(AI ai, byte? subFunction)
            : base(ai, (byte)ServiceIdentifier.RoutineControlResponse, Result.Positive, subFunction)
        {

        }

        public ConfirmParams(AI ai, byte[] message, int length)
            : base(ai, (byte)ServiceIdentifier.RoutineControlResponse, Result.Positive, null)
        {
            if (length < 2)
            {
                MessageTooShort(length, "routineControlType");
            }
            if (length < 4)
            {
                MessageTooShort(length, "routineIdentifier");
            }

            this.SubFunction = message[1];
            // Example: bytes 0x02 and 0x03 give 2 * 256 + 3 = 0x0203.
            this.routineIdentifier = (ushort)((message[2] * 256) + (message[3]));
            // A four-byte frame gives an empty status record, not null.
            this.routineStatusRecord = new byte[length - 4];
            Array.Copy(message, 4, this.routineStatusRecord, 0, length - 4);
        }
    }
}
