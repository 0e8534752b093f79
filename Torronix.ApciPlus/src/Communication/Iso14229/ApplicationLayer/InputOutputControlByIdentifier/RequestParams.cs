/*
 * Encodes an input/output control by identifier request as the identifier byte, the data
 * identifier high byte first, an optional control-parameter byte, then the control state and
 * enable mask as given. The control-parameter byte is sent by default, since its flag starts true.
 */
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using System.Collections.Generic;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.InputOutputControlByIdentifier
{
    public class RequestParams : BaseRequestParams
    {
        private ushort did;
        private byte[] controlState;
        private byte[] enableMask;
        private InputOutputControl inputOutputControlParameter;

        public override byte[] GetMessage(byte SI)
        {
            List<byte> message = new List<byte>();
            message.Add(SI);
            // Example: 0xF190 becomes 0xF1 then 0x90; the byte cast keeps only the low eight bits.
            message.Add((byte)(did >> 8));
            message.Add((byte)(did));
            // When the parameter was never assigned, this still writes the enum's default value
            // cast to a byte.
            if (useInputOutputControlParameter)
            {
                message.Add((byte)this.inputOutputControlParameter);
            }
            if (controlState != null)
            {
                message.AddRange(controlState);
            }
            if (this.EnableMask != null)
            {
                message.AddRange(this.EnableMask);
            }

            return message.ToArray();
        }

        public bool UseInputOutputControlParameter
        {
            get
            {
                return useInputOutputControlParameter;
            }
            set
            {
                useInputOutputControlParameter = value;
            }
        }

        public ushort DataIdentifier
        {
            get { return did; }
            set { did = value; }
        }

        public byte[] ControlState
        {
            get { return controlState; }
            set { controlState = value; }
        }

        public byte[] EnableMask
        {
            get { return enableMask; }
            set { enableMask = value; }
        }

        public InputOutputControl InputOutputControlParameter
        {
            get
            {
                return inputOutputControlParameter;
            }
            set
            {
                // Assigning a parameter re-enables the byte, so to omit it set
                // UseInputOutputControlParameter to false after this setter, not before.
                this.inputOutputControlParameter = value;
                useInputOutputControlParameter = true;
            }
        }

        private bool useInputOutputControlParameter = true;
    }
}
