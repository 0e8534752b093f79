/*
 * Encodes and decodes normal addressing on 29-bit identifiers whose upper bits come from a
 * configurable pattern. Bit 16 selects physical (clear) or functional (set), and the two low bytes
 * carry the addresses. The pattern is set only in the constructors and must leave bits 0-16 clear,
 * so it can be combined with the address bits by OR. TryGetCanId builds an identifier for an AI
 * without address extension, and TryGetAI accepts any extended identifier whose top bits equal the
 * pattern. Equality and the hash code depend on the pattern alone.
 */
using Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso15765.NetworkLayer
{
    /// <summary>
    /// Base class for CarDAQ Plus format with 3 bytes normal addressing.
    /// </summary>
    public class Iso15765NormalExtendedAddressFormat : IIso15765AddressFormat
    {
        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Iso15765NormalExtendedAddressFormat"/> class.
        /// </summary>
        /// <param name="pattern">The pattern.</param>
        public Iso15765NormalExtendedAddressFormat(Iso11898.DatalinkLayer.Identifier pattern)
		{
			Pattern = pattern;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Iso15765NormalExtendedAddressFormat"/> class,
		/// taking the data from another instance.
		/// </summary>
		/// <param name="other">The other instance copy the data from.</param>
		public Iso15765NormalExtendedAddressFormat(Iso15765NormalExtendedAddressFormat other)
		{
			Pattern = other.Pattern;
		}

        #endregion

        /// <summary>
        /// Value behind Pattern; its private setter only runs from the constructors.
        /// </summary>
        private Iso11898.DatalinkLayer.Identifier pattern;

        /// <summary>
        /// Gets the CAN ID pattern.
        /// </summary>
        /// <value>The CAN ID pattern.</value>
        /// <exception cref="InvalidCanIdPatternException">The value assigned contains more (not allowed) bits set.</exception>
        public Iso11898.DatalinkLayer.Identifier Pattern
        {
            get
            {
                return pattern;
            }
            private set
            {
                // Any of bits 0-16 being set makes the pattern throw. For example, 0x18DA_0000
                // passes, while 0x18DB_0000 fails because bit 16 is set.
                if ((value.Value & 0x1FFFF) != 0)
                {
                    throw new InvalidCanIdPatternException("Invalid CAN ID pattern set. Only bits 17-28 are significant.");
                }
                pattern = value;
            }
        }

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

            // Standard 11-bit identifiers never match, and this format never reads canData.
            if (canId.ExtensionFlag == 0)
            {
                return false;
            }

            // Bits 17 and up must equal the pattern. Bit 16 is left out of the mask because it
            // carries the target type.
            if ((canId.Value & 0xFFFE_0000) != Pattern.Value)
            {
                return false;
            }

            // The local sa holds bits 8-15 and ta bits 0-7, and the AI constructor takes SA
            // first, so the AI gets SA from bits 0-7 and TA from bits 8-15, as in TryGetCanId.
            // For example, 0x18DA_F110 with the default pattern gives SA 0x10, TA 0xF1 and
            // physical.
            byte sa = (byte)((canId.Value & 0x0000_FF00) >> 8);
            byte ta = (byte)(canId.Value & 0x0000_00FF);
            TAType taType = ((canId.Value & 0x0001_0000) == 0) ? TAType.Physical : TAType.Functional;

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

            // An AI with an address extension is refused, since this format has no data byte to
            // carry AE.
            if (ai.IsExtensionUsed)
            {
                canId = new Iso11898.DatalinkLayer.Identifier();
                return false;
            }

            // SA goes to bits 0-7 and TA to bits 8-15, and then the pattern's extension bits and,
            // for functional targets, bit 16 are OR-ed on top. For example, with the normal fixed
            // pattern, SA 0xF1, TA 0x10 and physical give the extension 0x2_10F1.
            uint ext = ai.SA | ((uint)ai.TA << 8);
            ext |= Pattern.IdentifierExtension | (uint)((ai.TAType == TAType.Physical) ? 0 : 0x10000);
            ushort baseId = Pattern.BaseIdentifier;
            canId = new Iso11898.DatalinkLayer.Identifier(baseId, ext);
            return true;
        }

        /// <summary>
        /// Gets the ISO 15765-2 addressing format.
        /// </summary>
        /// <value>The ISO 15765-2 addressing format.</value>
        public virtual Iso15765Addressing AddressFormat
        {
            get
            {
                return Iso15765Addressing.Iso15765_2_NormalAddressing_29bits;
            }
        }

        /// <summary>
        /// Gets the ISO 15765 address filter.
        /// </summary>
        /// <value>The ISO 15765 address filter.</value>
        public Communication.IIso15765AddressFilter Iso15765AddressFilter
        {
            get
            {
                // A new filter is built on every read, from the all-ones 11-bit base with
                // extension 0x2_0000 and from the pattern itself.
                return new Communication.Iso15765AddressFilter
                    (
                        this.AddressFormat,
                        new Communication.Iso11898CanIdentifierFilter(new Communication.Iso11898.DatalinkLayer.Identifier(0b111_1111_1111, 0x00_02_00_00), this.Pattern)
                    );
            }
        }

        /// <summary>
        /// Creates a shallow copy of this instance.
        /// </summary>
        public virtual object Clone()
        {
            return new Iso15765NormalExtendedAddressFormat(this);
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            // Shows bits 17-28 of the pattern as four hex digits, with bit 16 masked out; for
            // example, 0x18DA_0000 prints CANID=18da.
            return string.Format("CANID={0:x4}", ((pattern.Value >> 16) & 0xFFFE));
        }

		/// <summary>
		/// Determines whether the specified <see cref="object" />, is equal to this instance.
		/// </summary>
		/// <param name="other">The other <see cref="Iso15765NormalExtendedAddressFormat"/> to compare with.</param>
		/// <returns><c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.</returns>
		public override bool Equals(object other)
		{
			Iso15765NormalExtendedAddressFormat otherNormalExtendedAddressFormat = other as Iso15765NormalExtendedAddressFormat;
			if (otherNormalExtendedAddressFormat == null)
			{
				return false;
			}

			return Equals(otherNormalExtendedAddressFormat);
		}

		/// <summary>
		/// Determines whether the specified <see cref="Iso15765NormalExtendedAddressFormat" />, is equal to this instance.
		/// </summary>
		/// <param name="other">The other <see cref="Iso15765NormalExtendedAddressFormat"/> to compare with.</param>
		/// <returns><c>true</c> if the specified <see cref="Iso15765NormalExtendedAddressFormat" /> is equal to this instance; otherwise, <c>false</c>.</returns>
		public bool Equals(Iso15765NormalExtendedAddressFormat other)
		{
			// Compares the patterns only, which agrees with GetHashCode below.
			if (ReferenceEquals(other, null))
			{
				return false;
			}

			return Pattern.Equals(other.Pattern);
		}

		/// <summary>
		/// Returns a hash code for this <see cref="Iso15765NormalExtendedAddressFormat" />.
		/// </summary>
		/// <returns>A hash code for this instance.</returns>
		public override int GetHashCode()
		{
			return Pattern.GetHashCode();
		}
    }
}
