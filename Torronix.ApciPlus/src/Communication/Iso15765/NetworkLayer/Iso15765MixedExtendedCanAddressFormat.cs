/*
 * Encodes and decodes mixed addressing on 29-bit identifiers. The identifier carries a fixed upper
 * part, a two-bit target type, the TA byte and the SA byte, while the address extension AE travels
 * as the first data byte. TryGetCanId only accepts an AI that uses the extension, and TryGetAI
 * only accepts an extended identifier with at least one data byte. The type holds no state, so all
 * instances compare equal and Clone just makes a new one.
 */
using System;
using Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso15765.NetworkLayer
{
    /// <summary>
    /// RP1210 format with 29 bits extended CAN identifiers for remote diagnostics.
    /// </summary>
    internal class Iso15765MixedExtendedCanAddressFormat : IIso15765AddressFormat
    {
        #region constructors

        public Iso15765MixedExtendedCanAddressFormat()
        {
        }

        public Iso15765MixedExtendedCanAddressFormat(Iso15765MixedExtendedCanAddressFormat other)
        {
        }

        #endregion

        /// <summary>
        /// Returns a value indicating whether the CanId and CAN data could be converted to a matching AI.
        /// </summary>
        /// <param name="canId">The CAN identifier.</param>
        /// <param name="canData">The CAN 1st byte to append in the data contents.</param>
        /// <param name="ai">The AI.</param>
        /// <returns>A value indicating whether the conversion could be done.</returns>
        public bool TryGetAI(Iso11898.DatalinkLayer.Identifier canId, byte[] canData, out AI ai)
        {
            ai = new AI();

            // Standard 11-bit identifiers and frames without a first data byte cannot carry this
            // format. A null canData also returns here, so the read of canData[0] below is always
            // in range.
            if (canId.ExtensionFlag == 0 || canData == null || canData.Length < 1)
            {
                return false;
            }

            // Keeps bits 18 and up and requires them to equal 0x18CC_0000, which is the base
            // 0b110_0011_0011 (0x633) shifted left by 18. That is the same base TryGetCanId
            // writes.
            if ((canId.Value & 0xFFFC_0000U) != 0x18_CC_00_00u)
            {
                return false;
            }

            // SA is read from bits 8-15 and TA from bits 0-7, the reverse of where TryGetCanId
            // writes them. For example, 0x18CE_F110 decodes to SA 0xF1 and TA 0x10, and bits 16-17
            // give 0b10, which is physical.
            byte sa = (byte)((canId.Value & 0x0000_FF00U) >> 8);
            byte ta = (byte)(canId.Value & 0x0000_00FFU);
            byte taTypePattern = (byte)((canId.Value & 0x0003_0000U) >> 16);
            // Pattern 0b10 means physical and 0b01 means functional; 0b00 and 0b11 are rejected.
            if ((taTypePattern != 0x01) && (taTypePattern != 0x02))
            {
                return false;
            }

            TAType taType = (taTypePattern == 0x02) ? TAType.Physical : TAType.Functional;
            byte ae = canData[0];
            ai = new AI(ta, sa, taType, ae);
            return true;
        }

        /// <summary>
        /// Returns a value indicating whether the AI could be converted to matching CAN data parameters. 
        /// </summary>
        /// <param name="ai">The AI to convert.</param>
        /// <param name="canId">The CAN identifier.</param>
        /// <param name="canData">The CAN 1st byte to append in the data contents.</param>
        /// <returns>A value indicating whether the conversion could be done.</returns>
        public bool TryGetCanId(AI ai, out Iso11898.DatalinkLayer.Identifier canId, out byte[] canData)
        {
            // Without an address extension there is no AE to put in the first data byte, so the
            // call fails and returns an empty data array.
            if (!ai.IsExtensionUsed)
            {
                canId = new Iso11898.DatalinkLayer.Identifier();
                canData = new byte[0];
                return false;
            }

            // Bits 0-7 hold SA, bits 8-15 hold TA, and bits 16-17 hold the type (2 for physical, 1
            // for functional). For example, SA 0xF1, TA 0x10 and physical give 0x2_10F1.
            uint ext = (uint)((ai.SA & 0xFF) + ((ai.TA & 0xFF) << 8) + (((ai.TAType == TAType.Physical) ? 0x02 : 0x01) << 16));
            ushort baseId = 0b110_0011_0011;
            canId = new Iso11898.DatalinkLayer.Identifier(baseId, ext);
            canData = new byte[] { (byte)ai.AE };
            return true;
        }

        /// <summary>
        /// Gets the ISO 15765-2 addressing format.
        /// </summary>
        /// <value>The ISO 15765-2 addressing format.</value>
        public Iso15765Addressing AddressFormat
        {
            get
            {
                return Iso15765Addressing.Iso15765_2_MixedAddressing_29bits;
            }
        }

        /// <summary>
        /// Gets the ISO 15765-2 address filter.
        /// </summary>
        /// <value>The ISO 15765-2 address filter.</value>
        public Communication.IIso15765AddressFilter Iso15765AddressFilter
        {
            get
            {
                // A new filter object is built on every read. The identifier filter pairs an
                // all-ones 11-bit base with the 0x633 base used above, and both extension parts
                // are zero.
                return new Communication.Iso15765AddressFilter
                    (
                       this.AddressFormat,
                       new Communication.Iso11898CanIdentifierFilter(new Communication.Iso11898.DatalinkLayer.Identifier(0b111_1111_1111, 0), new Communication.Iso11898.DatalinkLayer.Identifier(0b110_0011_0011, 0)),
                       new Communication.ByteFilter(0x00, 0x00)
                    );
            }
        }

        /// <summary>
        /// Creates a shallow copy of this instance.
        /// </summary>
        public object Clone()
        {
            return new Iso15765MixedExtendedCanAddressFormat(this);
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            return "MIXED";
        }

		/// <summary>
		/// Determines whether the specified <see cref="object" />, is equal to this instance.
		/// </summary>
		/// <param name="other">The other <see cref="Iso15765MixedExtendedCanAddressFormat"/> to compare with.</param>
		/// <returns><c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.</returns>
		public override bool Equals(object other)
		{
			Iso15765MixedExtendedCanAddressFormat otherMixedExtendedCanAddressFormat = other as Iso15765MixedExtendedCanAddressFormat;
			if (otherMixedExtendedCanAddressFormat == null)
			{
				return false;
			}

			return Equals(otherMixedExtendedCanAddressFormat);
		}
		
		/// <summary>
		/// Determines whether the specified <see cref="Iso15765MixedExtendedCanAddressFormat" />, is equal to this instance.
		/// </summary>
		/// <param name="other">The other <see cref="Iso15765MixedExtendedCanAddressFormat"/> to compare with.</param>
		/// <returns><c>true</c> if the specified <see cref="Iso15765MixedExtendedCanAddressFormat" /> is equal to this instance; otherwise, <c>false</c>.</returns>
		public bool Equals(Iso15765MixedExtendedCanAddressFormat other)
		{
			return true;
		}

		/// <summary>
		/// Returns a hash code for this <see cref="Iso15765MixedExtendedCanAddressFormat" />.
		/// </summary>
		/// <returns>A hash code for this instance.</returns>
		public override int GetHashCode()
		{
			return this.GetType().GetHashCode();
		}
    }
}
