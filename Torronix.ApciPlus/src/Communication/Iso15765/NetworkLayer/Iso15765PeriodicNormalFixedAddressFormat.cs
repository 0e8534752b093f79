/*
 * Encodes and decodes periodic traffic on 29-bit identifiers. A fixed range of upper bits marks
 * the frame, bits 8-15 and 0-7 carry the addresses, and the target type is always physical.
 * TryGetCanId accepts only physical AIs without address extension, and TryGetAI maps every
 * accepted identifier back to a physical AI. The type holds no state, so all instances compare
 * equal and Clone returns a new empty object.
 */
using System;
using Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso15765.NetworkLayer
{
    /// <summary>
    /// CarDAQ Plus format with 3 bytes normal addressing using reserved TA-values.
    /// </summary>
    internal class Iso15765PeriodicNormalFixedAddressFormat : IIso15765AddressFormat
    {
        #region constructors

        public Iso15765PeriodicNormalFixedAddressFormat()
        {
        }

		public Iso15765PeriodicNormalFixedAddressFormat(Iso15765PeriodicNormalFixedAddressFormat other)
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

            // Standard identifiers are rejected, and this format never reads canData.
            if (canId.ExtensionFlag == 0)
            {
                return false;
            }

            // Bits 29 and up are masked off, and bits 16-28 must then lie from 0x1F42 to 0x1F7F
            // inclusive. For example, 0x1F50_xxxx passes, while 0x1F41_xxxx and 0x1F80_xxxx fail.
            if ((canId.Value & 0x1FFF_0000U) < 0x1F42_0000U)
            {
                return false;
            }

            if ((canId.Value & 0x1FFF_0000U) > 0x1F7F_0000U)
            {
                return false;
            }

			// SA comes from bits 8-15 and TA from bits 0-7, the reverse of where TryGetCanId puts
			// them.
			byte sa = (byte)((canId.Value & 0x0000_FF00) >> 8);
			byte ta = (byte)(canId.Value & 0x0000_00FF);
			// Bit 16 is never examined, so every accepted identifier gives a physical AI.
			TAType taType = TAType.Physical;

            ai = new AI(ta, sa, taType);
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
            canData = new byte[0];

            if (ai.IsExtensionUsed)
            {
            	canId = new Iso11898.DatalinkLayer.Identifier();
            	return false;
            }

            // Functional targets are refused, which matches TryGetAI producing only physical ones.
            if (ai.TAType != TAType.Physical)
            {
            	canId = new Iso11898.DatalinkLayer.Identifier();
            	return false;
            }

            // SA lands in bits 0-7, TA in bits 8-15, and adding 0x2_0000 sets bit 17. For example,
            // SA 0xF1 and TA 0x10 give 0x2_10F1.
            uint ext = ai.SA + ((uint)ai.TA << 8);
            ext += 0x0002_0000;
            ushort baseId = 0b111_1111_1101_0000;
            canId = new Iso11898.DatalinkLayer.Identifier(baseId, ext);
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
                return Iso15765Addressing.Iso15765_2_NormalFixedAddressing_29bits;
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
                // A new filter object is built on each read, and both identifiers leave the
                // extension at zero.
                return new Communication.Iso15765AddressFilter
                   (
                       this.AddressFormat,
                       new Communication.Iso11898CanIdentifierFilter(new Communication.Iso11898.DatalinkLayer.Identifier(0b111_1111_0000, 0b00), new Communication.Iso11898.DatalinkLayer.Identifier(0b111_1101_0000, 0b00))
                   );
            }
        }

        /// <summary>
        /// Creates a shallow copy of this instance.
        /// </summary>
        public object Clone()
        {
            return new Iso15765PeriodicNormalFixedAddressFormat(this);
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            return "PERIODIC";
        }

		/// <summary>
		/// Determines whether the specified <see cref="object" />, is equal to this instance.
		/// </summary>
		/// <param name="other">The other <see cref="Iso15765PeriodicNormalFixedAddressFormat"/> to compare with.</param>
		/// <returns><c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.</returns>
		public override bool Equals(object other)
		{
			Iso15765PeriodicNormalFixedAddressFormat otherPeriodicCanAddressFormat = other as Iso15765PeriodicNormalFixedAddressFormat;
			if (otherPeriodicCanAddressFormat == null)
			{
				return false;
			}

			return Equals(otherPeriodicCanAddressFormat);
		}

		/// <summary>
		/// Determines whether the specified <see cref="Iso15765PeriodicNormalFixedAddressFormat" />, is equal to this instance.
		/// </summary>
		/// <param name="other">The other <see cref="Iso15765PeriodicNormalFixedAddressFormat"/> to compare with.</param>
		/// <returns><c>true</c> if the specified <see cref="Iso15765PeriodicNormalFixedAddressFormat" /> is equal to this instance; otherwise, <c>false</c>.</returns>
		public bool Equals(Iso15765PeriodicNormalFixedAddressFormat other)
		{
			// There is no state to compare, so any two instances are equal, which is consistent
			// with the type-based hash code.
			return true;
		}

		/// <summary>
		/// Returns a hash code for this <see cref="Iso15765PeriodicNormalFixedAddressFormat" />.
		/// </summary>
		/// <returns>A hash code for this instance.</returns>
		public override int GetHashCode()
		{
			return this.GetType().GetHashCode();
		}
    }
}
