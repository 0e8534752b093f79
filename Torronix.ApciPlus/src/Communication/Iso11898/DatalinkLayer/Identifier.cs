/*
 * A CAN frame identifier value type holding an 11-bit base identifier and, for extended frames, an
 * 18-bit extension plus a flag. Constructors either take the parts directly or split a packed
 * standard or 29-bit number. Value packs the parts back into one number, and ToArray turns that
 * number into bytes. The ToString overloads print the identifier as space-separated bytes.
 */
using System;

using System.Text;

#pragma warning disable 1591 	// disable the warning about not having comments in the planned code
namespace Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer
{
    public struct Identifier : IFormattable
    {
        /// <summary>
        /// Standard identifier. Value later keeps only the low 11 bits of baseIdentifier.
        /// </summary>
        public Identifier(UInt16 baseIdentifier)
        {
            BaseIdentifier = baseIdentifier;
            ExtensionFlag = 0;
            IdentifierExtension = 0u;
        }

        public Identifier(UInt16 baseIdentifier, uint identifierExtension)
        {
            BaseIdentifier = baseIdentifier;
            ExtensionFlag = 1;
            IdentifierExtension = identifierExtension;
        }

        /// <summary>
        /// For extended identifiers, bits 28..18 become the base and bits 17..0 the extension:
        /// 0x18DAF110 gives base 0x636 and extension 0x2F110. For standard identifiers, only bits
        /// 10..0 are kept.
        /// </summary>
        public Identifier(uint value, bool isExtended)
        {
            if (isExtended)
            {
                BaseIdentifier = (UInt16)((value >> 18) & 0x07FF);
                ExtensionFlag = 1;
                IdentifierExtension = value & 0x03FFFF;
            }
            else
            {
                BaseIdentifier = (UInt16)(value & 0x07FF);
                ExtensionFlag = 0;
                IdentifierExtension = 0u;
            }
        }

        public UInt16 BaseIdentifier;
        public byte ExtensionFlag;
        public uint IdentifierExtension;

        /// <summary>
        /// Inverse of the packing constructor: base 0x636 and extension 0x2F110 give 0x18DAF110
        /// again. Bits above 11 in BaseIdentifier or above 18 in IdentifierExtension are masked
        /// off.
        /// </summary>
        public uint Value
        {
            get
            {
                uint result = ((uint)BaseIdentifier) & 0x07FF;
                if (ExtensionFlag != 0)
                {
                    result <<= 18;
                    result |= IdentifierExtension & 0x03FFFF;
                }
                return result;
            }
        }

        /// <summary>
        /// Always four bytes, even for a standard identifier. BitConverter orders them by the
        /// machine's endianness.
        /// </summary>
        public byte[] ToArray()
        {
            return BitConverter.GetBytes(Value);
        }

        public override string ToString()
        {
            return ToString(null, null);
        }

        public string ToString(string format)
        {
            return ToString(format, null);
        }

        public string ToString(IFormatProvider formatProvider)
        {
            return ToString(null, formatProvider);
        }

        /// <summary>
        /// Accepts only a one-character format and defaults to "x"; "x" or "X" becomes "x2" or "X2"
        /// so each byte shows two hex digits. A standard identifier prints the two bytes of
        /// BaseIdentifier, so 0x123 gives "01 23". An extended identifier prints the four bytes of
        /// Value high byte first, so 0x18DAF110 gives "18 da f1 10".
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (String.IsNullOrEmpty(format)) format = "x";
            if (format.Length != 1) throw new FormatException(String.Format("Invalid format string: \"{0}\".", format));

            string StringFormat = format;
            if (format.Equals("x", StringComparison.CurrentCultureIgnoreCase)) StringFormat += "2";

            string result = "";
            if (ExtensionFlag == 0)
            {
                result = String.Format("{0} {1}", ((byte)(BaseIdentifier >> 8)).ToString(StringFormat, formatProvider),
                                                  ((byte)(BaseIdentifier)).ToString(StringFormat, formatProvider));
            }
            else
            {
                uint value = Value;
                result = String.Format("{0} {1} {2} {3}", ((byte)(value >> 24)).ToString(StringFormat, formatProvider),
                                                          ((byte)(value >> 16)).ToString(StringFormat, formatProvider),
                                                          ((byte)(value >> 8)).ToString(StringFormat, formatProvider),
                                                          ((byte)value).ToString(StringFormat, formatProvider));
            }
            return result;
        }
    }
}
