/*
 * Represents a single frame, either built for sending from a complete short message or parsed
 * from received CAN data. The single PCI byte holds type 0 in the high nibble and the message
 * length (SF_DL) in the low nibble, so a single frame carries at most 7 bytes, or 6 with an
 * address extension byte.
 */
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Handlers.Iso15765.NetworkLayer.LocalHandler
{
    /// <summary>
    /// Single Frame
    /// </summary>
    internal class SingleFrame : N_PDU
    {
        public SingleFrame(AI n_ai, byte[] N_Data, bool usePadding, IIso15765AddressConverter converter)
            : base(n_ai, N_Data, usePadding, converter)
        {
            m_PCI = new byte[1];
            m_PCI[0] = (byte)(((byte)N_PCItype.SingleFrame << 4) | (N_Data.Length & 0xF));

            if ((N_Data.Length == 0) || (N_Data.Length > (AI.IsExtensionUsed ? 6 : 7)))
            {
                State = PduState.NotValid;
            }
        }

        public SingleFrame(Identifier identifier, byte dlc, byte[] data, uint timeStamp, IIso15765AddressConverter converter)
            : base(identifier, data, timeStamp, false, converter)
        {
            int arbitrationOffset = AI.IsExtensionUsed ? 1 : 0;

            m_PCI = new byte[1];
            // The frame must hold its PCI byte, and SF_DL must be at least 1 and fit in the bytes
            // that follow it.
            if ((data == null) || (dlc < 1 + arbitrationOffset) || (dlc > data.Length))
            {
                m_N_Data = new byte[0];
                State = PduState.NotValid;
                return;
            }

            m_PCI[0] = data[arbitrationOffset];
            int length = m_PCI[0] & 0xF;
            if ((length == 0) || (length > dlc - 1 - arbitrationOffset))
            {
                m_N_Data = new byte[0];
                State = PduState.NotValid;
                return;
            }

            m_N_Data = new byte[length];
            for (int i = 0; i < length; i++)
            {
                m_N_Data[i] = data[arbitrationOffset + 1 + i];
            }

            if (dlc > 8)
            {
                State = PduState.NotValid;
            }
        }

        /// <summary>
        /// Length of the message carried by the frame.
        /// </summary>
        public byte SF_DL
        {
            get { return (byte)(m_PCI[0] & 0xF); }
        }
    }
}
