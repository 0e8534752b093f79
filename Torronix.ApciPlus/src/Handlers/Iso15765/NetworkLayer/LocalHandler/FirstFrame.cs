/*
 * Represents a first frame, either built for sending from its payload part and total message
 * length, or parsed from received CAN data. The total length is a 12-bit value split across the
 * two PCI bytes and read back through FF_DL.
 */
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Handlers.Iso15765.NetworkLayer.LocalHandler
{
    /// <summary>
    /// First Frame
    /// </summary>
    internal class FirstFrame : N_PDU
    {
        public FirstFrame(AI n_ai, byte[] N_Data, uint FF_DL, bool usePadding, IIso15765AddressConverter converter)
            : base( n_ai, N_Data, usePadding, converter )
        {
            m_PCI = new byte[2];
            m_PCI[0] = (byte)((byte)N_PCItype.FirstFrame << 4);
            // Only the low 12 bits of FF_DL are encoded: for 300 (0x12C) the first byte gets 0x1
            // in its low nibble and the second byte gets 0x2C, while a length of 4096 would encode
            // as 0.
            m_PCI[0] |= (byte)((FF_DL >> 8) & 0xF);
            m_PCI[1] = (byte)(FF_DL & 0xFF);

            if ((dlc > 8) || (AI.TAType == TAType.Functional))
            {
                State = PduState.NotValid;
            }
        }

        public FirstFrame(Identifier identifier, byte dlc, byte[] data, uint timeStamp, IIso15765AddressConverter converter): base( identifier, data, timeStamp, false, converter )
        {
            int arbitrationOffset = AI.IsExtensionUsed ? 1 : 0;

            // A frame needs 2 bytes, or 3 with extended addressing; a shorter one gets an empty
            // payload and is marked not valid.
            if ((data == null) || (dlc < 2 + arbitrationOffset) || (dlc > data.Length))
            {
                m_N_Data = new byte[0];
                m_PCI = new byte[2];
                m_PCI[0] = (byte)((byte)N_PCItype.FirstFrame << 4);
                State = PduState.NotValid;
                return;
            }

            // The payload is everything after the PCI bytes: 6 bytes for a full 8-byte frame, or 5
            // with extended addressing.
            m_N_Data = new byte[dlc - 2 - arbitrationOffset];
            for (int i = 0; i < dlc - 2 - arbitrationOffset; i++)
            {
                m_N_Data[i] = data[i + 2 + arbitrationOffset];
            }

            m_PCI = new byte[2];
            m_PCI[0] = data[arbitrationOffset + 0];
            m_PCI[1] = data[arbitrationOffset + 1];

            if ((dlc > 8) || (AI.TAType == TAType.Functional))
            {
                State = PduState.NotValid;
            }
        }

        public ushort FF_DL
        {
            get
            {
                return (ushort)(((m_PCI[0] & 0xf) << 8) | m_PCI[1]);
            }
        }
    }
}
