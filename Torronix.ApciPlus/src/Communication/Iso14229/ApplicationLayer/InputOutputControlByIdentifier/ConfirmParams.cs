/*
 * Decodes a positive response to input/output control by identifier into a data identifier and a
 * control status record. Both decoding constructors read the identifier from bytes 1 and 2 as a
 * big-endian pair and copy every byte after them into the record, while the bare constructor
 * leaves both properties for the caller to set.
 */
using Torronix.ApciPlus.Utilities;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.InputOutputControlByIdentifier
{
    public class ConfirmParams : BaseConfirmParams
    {
        public ConfirmParams(AI ai)
            : base(ai, (byte)ServiceIdentifier.InputOutputControlByIdentifierResponse, Result.Positive, null)
        {
        }

        public ConfirmParams(AI ai, byte[] message)
            : base(ai, (byte)ServiceIdentifier.InputOutputControlByIdentifierResponse, Result.Positive, null)
        {
            // Three bytes are the minimum: the response identifier plus the two identifier bytes.
            if (message.Length < 3)
            {
                throw new System.Exception(string.Format("message is to short. Length = {0}", message.Length));
            }
            if (SI != message[0])
            {
                throw new System.Exception(string.Format("Message is not a confirmation for {0}; messag[0] = {1}", "DynamicallyDefineDataIdentifier", ((DataIdentifier)message[0]).ToString()));
            }

            // Example: bytes 0xF1 and 0x90 give 0xF1 * 256 + 0x90 = 0xF190.
            this.DataIdentifier = (ushort)((message[1] << 8) + message[2]);

            // A three-byte message yields an empty record rather than null, so callers can read
            // its Length without a null check.
            this.ControlStatusRecord = new byte[message.Length - 3];
            if (this.ControlStatusRecord.Length > 0)
            {
                System.Array.Copy(
                    message, 3,
                    this.ControlStatusRecord, 0, this.ControlStatusRecord.Length);
            }
        }

        /// <summary>
        /// This overload passes 111 to the base and does no identifier check. It
        /// sizes the record from length, not from message.Length.
        /// </summary>
        public ConfirmParams(AI ai, byte[] message, uint length)
            : base(ai, (byte)ServiceIdentifier.InputOutputControlByIdentifierResponse, Result.Positive, null)
        {
            if (length < 3)
            {
                MessageTooShort((int)length, "dataIdentifier");
            }

            this.DataIdentifier = (ushort)((message[1] << 8) + message[2]);

            // Here length, not the array size, bounds the record: with length 5 only bytes 3 and 4
            // are copied, whatever follows them in message.
            this.ControlStatusRecord = new byte[(int)length - 3];
            if (this.ControlStatusRecord.Length > 0)
            {
                System.Array.Copy(
                    message, 3,
                    this.ControlStatusRecord, 0, this.ControlStatusRecord.Length);
            }
        }

        public ushort DataIdentifier
        {
            get;
            set;
        }
        public byte[] ControlStatusRecord
        {
            get;
            set;
        }
    }
}
