/*
 * Builds consecutive frames, whose single PCI byte holds type 2 in the high nibble and a sequence
 * number in the low nibble, either for sending or by splitting received bytes into PCI and
 * payload.
 */
using System;

using Torronix.ApciPlus.Utilities;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer;

namespace Torronix.ApciPlus.Handlers.Iso15765.NetworkLayer.LocalHandler
{
    /// <summary>
    /// Class representing a Consecutive frame for the Network Layer
    /// </summary>
    internal class ConsecutiveFrame : N_PDU
    {
        public ConsecutiveFrame(AI n_ai, byte[] N_Data, byte SN, bool usePadding, IIso15765AddressConverter converter)
            : base(n_ai, N_Data, usePadding, converter)
        {
            this.m_PCI = new Byte[1];
            this.m_PCI[0] = 32; // PCI: 0x2 (Network Message Type Identification, four high bits) 
            // Only the low four bits of SN are kept, so SN 17 gives PCI 0x21 and sequence number
            // 1.
            this.m_PCI[0] |= (byte)(SN & 0xf);
            // A frame longer than 8 bytes, or one addressed with the Functional target address
            // type, is marked NotValid.
            if (dlc > 8 || this.AI.TAType == TAType.Functional)
            {
                this.State = PduState.NotValid;
            }
        }

        public ConsecutiveFrame(Identifier identifier, byte dlc, byte[] data, uint timeStamp, IIso15765AddressConverter converter)
            : base(identifier, data, timeStamp, false, converter)
        {
            int ISO15765_3_AddressExtension = AI.IsExtensionUsed ? 1 : 0;
            // Received data must hold the PCI byte after any extension byte, and dlc cannot exceed
            // the bytes supplied. Otherwise the payload is empty and the PCI is copied only when
            // it is present.
            if (data == null || dlc < 1 + ISO15765_3_AddressExtension || dlc > data.Length)
            {
                this.m_N_Data = new Byte[0];
                this.m_PCI = new Byte[1];
                if (data != null && data.Length > ISO15765_3_AddressExtension)
                {
                    this.m_PCI[0] = data[ISO15765_3_AddressExtension];
                }
                this.State = PduState.NotValid;
                return;
            }
            // The payload is the dlc bytes after the extension and PCI bytes; for example, Mixed
            // format with dlc 8 gives 6 payload bytes.
            this.m_N_Data = new Byte[dlc - 1 - ISO15765_3_AddressExtension];
            for (int i = 0; i < (dlc - 1 - ISO15765_3_AddressExtension); i++)
            {
                this.m_N_Data[i] = data[i + 1 + ISO15765_3_AddressExtension];
            }

            this.m_PCI = new Byte[1];
            this.m_PCI[0] = data[ISO15765_3_AddressExtension];

            if (dlc > 8 || this.AI.TAType == TAType.Functional)
            {
                this.State = PduState.NotValid;
            }
        }

        //--------------------
        // Accessor properties

        /// <summary>
        /// Sequence Number 
        /// </summary>
        public byte SN
        {
            get { return (byte)(m_PCI[0] & 0xf); }
        }
    }
}
