/*
 * Holds one network-layer frame of the transport protocol. It is built either from address
 * information and payload for sending, or from a received CAN identifier and data bytes. Derived
 * frame types fill in the PCI bytes. The identifier, dlc and data properties then combine the
 * address extension byte, PCI and payload into what the data link layer sends. The converter maps
 * between address information and CAN identifiers in both directions. State starts as Initial and
 * is set to NotValid whenever a constructor rejects its input.
 */
using System;
using Torronix.ApciPlus.Utilities;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer;


namespace Torronix.ApciPlus.Handlers.Iso15765.NetworkLayer.LocalHandler
{
    /// <summary>
    /// Class representing a Network layer Protocol Data Unit
    /// </summary>
    internal abstract class N_PDU
    {
        public enum AddressingFormat
        {
            NormalFixed,
            Extended,
            Mixed
        }

        public enum PduState
        {
            Initial,
            Requested,
            TransmitConfirmed,
            TransmitNotComplete,
            ConfirmTimeout,
            RequestFailed,
            NotValid
        }

        //------ constructor--------

        private AI m_N_AI;

        /// <summary>
        /// Payload that follows the PCI; it may be null, which the dlc and data properties treat as
        /// zero length.
        /// </summary>
        protected Byte[] m_N_Data;

        /// <summary>
        /// Protocol Control Information contains protocol control flags etc
        /// </summary>
        protected Byte[] m_PCI;

        /// <summary>
        /// Only the receiving constructor sets this, so frames built for sending keep zero.
        /// </summary>
        private UInt32 m_timeStamp = 0;

        private AddressingFormat m_format;

        /// <summary>
        /// When true, transmitted frames are always 8 bytes and received data shorter than 8 bytes
        /// is rejected.
        /// </summary>
        internal bool m_usePadding = true;

        private PduState m_state = PduState.Initial;

        internal IIso15765AddressConverter converter;

        /// <summary>
        /// Create a N_PDU given the network data and address information
        /// </summary>
        /// <param name="n_ai"></param>
        /// <param name="N_Data"></param>
        public N_PDU(AI n_ai, byte[] N_Data, bool usePadding, IIso15765AddressConverter converter)
        {
            this.converter = converter;
            this.m_N_AI = n_ai;
            this.m_N_Data = N_Data;
            m_format = AddressingFormat.NormalFixed;
            // Address information with an extension byte selects Mixed format; the constructors
            // never pick Extended.
            if (m_N_AI.IsExtensionUsed)
                m_format = AddressingFormat.Mixed;
            this.m_usePadding = usePadding;
        }

        /// <summary>
        /// Create a N_PDU given the CAN message
        /// </summary>
        /// <param name="identifier"></param>
        /// <param name="data"></param>
        /// <param name="timeStamp"></param>
        public N_PDU(Identifier identifier, Byte[] data, uint timeStamp, bool usePadding, IIso15765AddressConverter converter)
        {
            this.converter = converter;
            // Identifiers whose ExtensionFlag is not 1 are rejected at once, which leaves address,
            // format and timestamp at their defaults.
            if (identifier.ExtensionFlag != 1)
            {
                this.m_state = PduState.NotValid;
                return;
            }

            m_usePadding = usePadding;
            if (m_usePadding == true && data.Length < 8)
            {
                this.m_state = PduState.NotValid;
                return;
            }

            // A failed mapping marks the frame NotValid, but unlike the checks above, construction
            // goes on.
            if (!this.converter.TryGetAIFromCanId(identifier, data, out m_N_AI))
            {
                this.m_state = PduState.NotValid;
            }

            m_format = AddressingFormat.NormalFixed;
            if (AI.IsExtensionUsed)
                m_format = AddressingFormat.Mixed;
            this.m_timeStamp = timeStamp;
        }

        //------- general properties

        /// <summary>
        /// Network data
        /// </summary>
        public Byte[] N_Data
        {
            get { return m_N_Data; }
        }

        /// <summary>
        /// Network Address Information
        /// </summary>
        public AI AI
        {
            get { return m_N_AI; }
        }

        /// <summary>
        /// Protocol Control Information
        /// </summary>
        public Byte[] PCI
        {
            get { return m_PCI; }
        }

        /// <summary>
        /// Network Message Type
        /// </summary>
        public N_PCItype N_PCItype
        {
            // The message type is the high nibble of the first PCI byte, so 0x23 gives type 2.
            get { return (N_PCItype)(m_PCI[0] >> 4); }
        }


        //------- CAN message accessors

        /// <summary>
        /// Return the Identifier that is used by the data link layer for transmit
        /// </summary>
        public Identifier identifier
        {
            get
            {
                Identifier id = new Identifier();

                // Mixed format asks the converter for a RemoteDiagnostics identifier, otherwise
                // for Diagnostics. The extra bytes the converter returns are discarded, and
                // a failed mapping throws.
                MessageType msgType = (m_format == AddressingFormat.Mixed) ? MessageType.RemoteDiagnostics : MessageType.Diagnostics;
                byte[] dummy;
                if (!converter.TryGetCanIdFromAI(msgType, m_N_AI, out id, out dummy))
                {
                    throw new InvalidOperationException("Could not create CAN ID.");
                }

                return id;
            }
        }

        /// <summary>
        /// Return the data length required for transmit
        /// </summary>
        public byte dlc
        {
            get
            {
                if (this.m_usePadding == true)
                    return 8;

                int dataLength = (this.N_Data == null) ? 0 : this.N_Data.Length;

                // Without padding, the length counts the address extension byte, the PCI bytes and
                // the payload; for example, Mixed format with one PCI byte and five payload bytes
                // gives 7.
                return (byte)(((m_format == AddressingFormat.Mixed) ? 1 : 0) + this.PCI.Length + dataLength);
            }
        }

        /// <summary>
        /// Return the array of data that is sent with CAN message
        /// </summary>
        public Byte[] data
        {
            get
            {
                int dataLength = (this.N_Data == null) ? 0 : this.N_Data.Length;
                int ISO15765_3_Addressing = (m_format == AddressingFormat.Mixed) ? 1 : 0;
                // The layout is an optional extension byte, then the PCI, then the payload. With
                // padding the array is fixed at 8 and unused trailing bytes stay zero; for
                // example, NormalFixed with PCI 0x21 and a three-byte payload gives 21 p0 p1 p2 00
                // 00 00 00.
                byte[] result = new byte[(this.m_usePadding == true) ? 8 : (ISO15765_3_Addressing + this.PCI.Length + dataLength)];

                if (ISO15765_3_Addressing == 1)
                {
                    result[0] = m_N_AI.AEbyte;
                }

                for (int i = 0; i < this.PCI.Length; i++)
                    result[ISO15765_3_Addressing + i] = this.PCI[i];

                for (int i = 0; i < dataLength; i++)
                    result[ISO15765_3_Addressing + this.PCI.Length + i] = this.N_Data[i];

                return result;
            }
        }

        //------ Other accessors------

        public PduState State
        {
            get { return m_state; }
            set { m_state = value; }
        }

        public UInt32 TimeStamp
        {
            get { return m_timeStamp; }
        }

        public AddressingFormat Format
        {
            get { return m_format; }
        }
    }
}
