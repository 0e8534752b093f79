/*
 * Represents a flow control frame, either built for sending from a flow status, block size and
 * minimum separation time, or parsed from received CAN data. The three protocol bytes live in
 * m_PCI: the type byte carrying the status in its low nibble, then BS, then STmin. Both
 * constructors mark frames longer than 8 bytes, or functionally addressed, as not valid.
 */
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Handlers.Iso15765.NetworkLayer.LocalHandler
{
    /// <summary>
    /// Flow Control Frame
    /// </summary>
    internal class FlowControlFrame : N_PDU
    {
        public enum FlowStatus : int
        {
            ContinueToSend = 0,
            Wait = 1,
            Overflow = 2
        }

        public FlowControlFrame(AI n_ai, FlowStatus FS, byte BS, byte STmin, bool usePadding, IIso15765AddressConverter converter)
            : base( n_ai, null, usePadding, converter )
        {
            m_PCI = new byte[3];
            m_PCI[0] = (byte)((byte)N_PCItype.FlowControl << 4);
            // The status is masked to its low 4 bits before being merged into the type byte.
            m_PCI[0] |= (byte)((byte)FS & 0xF);
            m_PCI[1] = BS;
            m_PCI[2] = STmin;

            if ((dlc > 8) || (AI.TAType == TAType.Functional))
            {
                State = PduState.NotValid;
            }
        }

        public FlowControlFrame(Identifier identifier, byte dlc, byte[] data, uint timeStamp, IIso15765AddressConverter converter)
            : base( identifier, data, timeStamp, false, converter )
        {
            // With extended addressing the first data byte is the address extension, so the
            // protocol bytes start one byte later.
            int arbitrationOffset = AI.IsExtensionUsed ? 1 : 0;

            m_N_Data = null; // Extended Addressing would give us 1..2 bytes of n_data

            m_PCI = new byte[3];
            // A frame needs 3 bytes, or 4 with extended addressing; a shorter one keeps only the
            // type byte and is marked not valid.
            if ((data == null) || (dlc < 3 + arbitrationOffset) || (dlc > data.Length))
            {
                m_PCI[0] = (byte)((byte)N_PCItype.FlowControl << 4);
                State = PduState.NotValid;
                return;
            }

            m_PCI[0] = data[arbitrationOffset + 0];
            m_PCI[1] = data[arbitrationOffset + 1];
            m_PCI[2] = data[arbitrationOffset + 2];

            if ((dlc > 8) || (AI.TAType == TAType.Functional))
            {
                State = PduState.NotValid;
            }
        }

        public FlowStatus FS
        {
            get
            {
                return (FlowStatus)(m_PCI[0] & 0xF);
            }
        }

        public byte BS
        {
            get
            {
                return m_PCI[1];
            }
        }

        public byte STmin
        {
            get
            {
                return m_PCI[2];
            }
        }
    }
}
