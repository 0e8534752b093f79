/*
 * Normal fixed addressing as a preset of the normal extended format. The pattern is fixed at base
 * 0x636 with extension bit 17 set, which makes 0x18DA_0000, so physical identifiers take the form
 * 0x18DA_xxxx and functional ones 0x18DB_xxxx. Only AddressFormat and Clone differ from the base
 * class.
 */
using Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso15765.NetworkLayer
{
    /// <summary>
    /// CarDAQ Plus format with 3 bytes normal fixed addressing.
    /// </summary>
    internal class Iso15765NormalFixedAddressFormat : Iso15765NormalExtendedAddressFormat
    {
        #region constructors

        public Iso15765NormalFixedAddressFormat()
            : base(new Iso11898.DatalinkLayer.Identifier(0b110_0011_0110, 0b10_0000_0000_0000_0000))
        {
        }

		public Iso15765NormalFixedAddressFormat(Iso15765NormalFixedAddressFormat other)
			: base(other)
        {
		}

		#endregion

		/// <summary>
		/// Gets the ISO 15765-2 addressing format.
		/// </summary>
		/// <value>The ISO 15765-2 addressing format.</value>
		public override Iso15765Addressing AddressFormat
		{
			get
			{
				return Iso15765Addressing.Iso15765_2_NormalFixedAddressing_29bits;
			}
		}

		/// <summary>
		/// Creates a shallow copy of this instance.
		/// </summary>
		public override object Clone()
        {
            return new Iso15765NormalFixedAddressFormat(this);
        }
	}
}
