/*
 * Stores a diagnostic trouble code as three bytes and derives every other view from them. The
 * first two bytes form a 16-bit component identifier: its top two bits select the letter, the next
 * two bits give the digit after it, and the low 12 bits are the consecutive number. The third byte
 * splits into failure category and subtype nibbles. Constructors build the bytes from raw values,
 * a packed 24-bit integer, or a letter code plus consecutive number. The SystemCategory and
 * ConsecutiveNumber setters rewrite only their own bits, and XML reading and writing exchange the
 * same 24-bit value as bare hexadecimal digits.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer
{
    /// <summary>
    /// <para>A three-byte value indicating the identification number of a Diagnostic Trouble Code (DTC).</para>
    /// <para>Each DTC shall have a unique identification number.</para>
    /// <para>
    /// The three-byte value shall be encoded.<br/>
    /// The first two bytes of the DTC shall provide identification of the vehicle system
    /// and a specific failure within that system.
    /// The third byte shall provide information about the type of error found.
    /// </para>
    /// </summary>
    /// <remarks>
    /// Class member fields are not named with camel-case notation, since DTC field names
    /// must be externally viewable with names specified by SAE J2012. The naming convention
    /// shall follow the section 3.3 and 3.4 of SAE J2012.
    /// </remarks>
    [Serializable]
    public struct Dtc : IApciPlusXmlSerializable
    {
        /// <summary>
        /// The first (most significant) byte of the DTC ID.
        /// </summary>
        public byte HighByte;
        /// <summary>
        /// The second byte of the DTC ID.
        /// </summary>
        public byte MiddleByte;
        /// <summary>
        /// <para>
        /// The third (least significant) byte of the DTC ID.
        /// The contents of the byte value shall be encoded based on the error type.
        /// SAE J2012-DA shall list all the valid failure types.
        /// </para>
        /// </summary>
        internal byte LowByte;

        /// <summary>
        /// Initializes a new instance of the <see cref="Dtc"/> struct based on the given bytes.
        /// </summary>
        /// <param name="highByte">
        /// The first (most significant) byte of the DTC ID.
        /// </param>
        /// <param name="middleByte">
        /// The second byte of the DTC ID.
        /// </param>
        /// <param name="failureTypeByte">
        /// The third (least significant) byte of the DTC ID.
        /// The contents of the byte value shall be encoded based on the error type.
        /// SAE J2012-DA shall list all the valid failure types.
        /// </param>
        public Dtc(byte highByte, byte middleByte, byte failureTypeByte)
        {
            HighByte = highByte;
            MiddleByte = middleByte;
            LowByte = failureTypeByte;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Dtc"/> struct based on the given single
        /// 3-byte value.
        /// </summary>
        /// <param name="dtc">
        /// The 3-byte DTC value. The high byte of the given <paramref name="dtc"/> shall be equal
        /// to <c><paramref name="dtc"/> &gt;&gt; 16</c>, and the middle byte shall be equal to
        /// <c><paramref name="dtc"/> &gt;&gt; 8</c>, and the low byte shall be equal to
        /// <paramref name="dtc"/>.
        /// </param>
        public Dtc(uint dtc)
        {
            // Only the low 24 bits are kept, so 0x01ABCDEF gives HighByte 0xAB, MiddleByte 0xCD
            // and LowByte 0xEF, and the 0x01 is dropped.
            HighByte = (byte)(dtc >> 16);
            MiddleByte = (byte)(dtc >> 8);
            LowByte = (byte)dtc;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Dtc"/> struct based on the given parameters.
        /// </summary>
        /// <param name="systemCodeCategory">
        /// The system code category: 'P', 'C', 'B', or 'U', and ranges from 0 to 3.
        /// </param>
        /// <param name="consecutiveValue">
        /// The system code consecutive number.
        /// </param>
        /// <param name="failureTypeByte">
        /// The third (least significant) byte of the DTC ID.
        /// The contents of the byte value shall be encoded based on the error type.
        /// SAE J2012-DA shall list all the valid failure types.
        /// </param>
        public Dtc(string systemCodeCategory, UInt16 consecutiveValue, byte failureTypeByte)
        {
            // HighByte gets the category bits plus bits 8-11 of the consecutive value, and
            // MiddleByte gets its low eight bits. CalculateHighByte throws ArgumentException for
            // out-of-range input.
            this.HighByte = CalculateHighByte(systemCodeCategory, consecutiveValue);
            this.MiddleByte = (byte)(consecutiveValue & 0xFF);
            this.LowByte = failureTypeByte;
        }

        private static byte CalculateHighByte(string category, ushort consecutiveValue)
        {
            byte highByte = 0;
            // Surrounding whitespace is ignored, but the trimmed text must be exactly one letter
            // and one digit, such as "P0" or "U3".
            string trimmedCodeCategory = category.Trim();
            if (trimmedCodeCategory.Length != 2)
            {
                throw new ArgumentException("Invalid length of Code Category", "systemCodeCategory");
            }

            // The consecutive number occupies 12 bits, so any value of 0x1000 or above is rejected
            // rather than truncated.
            if ((consecutiveValue & 0xF000) != 0)
            {
                throw new ArgumentException("Consecutive value is too large", "consecutiveValue");
            }

            // The letter sets the top two bits of the high byte (P 00, C 01, B 10, U 11). Each
            // non-P case then jumps into the P case, so digit parsing and the consecutive bits are
            // handled once for all letters.
            switch (trimmedCodeCategory[0])
            {
                case 'C':
                    highByte = 0x40;
                    goto case 'P';
                case 'B':
                    highByte = 0x80;
                    goto case 'P';
                case 'U':
                    highByte = 0xC0;
                    goto case 'P';
                case 'P':
                    byte trimmedPArgument;
                    // The remaining single character must parse as a number, otherwise
                    // ArgumentException is thrown.
                    if (!byte.TryParse(trimmedCodeCategory.Substring(1), out trimmedPArgument))
                    {
                        throw new ArgumentException("Invalid Code Category", "systemCodeCategory");
                    }

                    // The digit goes into bits 4-5, which hold only 0 to 3, so "P4" and above are
                    // rejected.
                    if (trimmedPArgument > 3)
                    {
                        throw new ArgumentException("Invalid Code Category", "systemCodeCategory");
                    }

                    highByte = (byte)(highByte | (byte)(trimmedPArgument << 4));

                    // For example, "B2" with consecutive 0x345 gives 0x80, then 0x80 | 0x20 =
                    // 0xA0, then 0xA0 | 0x03 = 0xA3, while the constructor puts 0x45 in
                    // MiddleByte.
                    highByte = (byte)(highByte | (consecutiveValue & 0xF00) >> 8);
                    break;

                default:
                    throw new ArgumentException("Invalid Code Category", "systemCodeCategory");
            }

            return highByte;
        }

        /// <summary>
        /// Gets failure component identifier.
        /// </summary>
        public UInt16 FailureComponentIdentifier
        {
            // HighByte forms the upper eight bits, so bytes 0x52 and 0x34 give 0x5234.
            get { return (UInt16)((HighByte << 8) | MiddleByte); }
        }

        /// <summary>
        /// Gets failure component identifier with diagnostics display value.
        /// </summary>
        public string FailureComponentIdentifierDisplayValue
        {
            get { return ToCodedString(this.FailureComponentIdentifier); }
        }

        private string ToCodedString(UInt16 faultCode)
        {
            // The top nibble runs from 0 to 15. Each group of four values maps to one letter, and
            // the offset inside the group becomes the digit, so 0x5 becomes "C1".
            int systemCodeCategory = (faultCode & 0xF000) >> 12;
            int consecutiveCode = (this.FailureComponentIdentifier & 0x0FFF);

            StringBuilder builder = new StringBuilder();

            if (systemCodeCategory < 4)
            {
                builder.Append("P");
                builder.Append(string.Format("{0:X1}", systemCodeCategory));
            }
            else if (systemCodeCategory < 8)
            {
                builder.Append("C");
                builder.Append(string.Format("{0:X1}", systemCodeCategory - 4));
            }
            else if (systemCodeCategory < 12)
            {
                builder.Append("B");
                builder.Append(string.Format("{0:X1}", systemCodeCategory - 8));
            }
            else
            {
                builder.Append("U");
                builder.Append(string.Format("{0:X1}", systemCodeCategory - 12));
            }

            // Three zero-padded uppercase hexadecimal digits follow the letter and digit, so
            // identifier 0x5123 yields "C1123" and 0x0001 yields "P0001".
            builder.Append(String.Format("{0:X3}", consecutiveCode));

            return builder.ToString();
        }

        /// <summary>
        /// Gets failure category.
        /// </summary>
        public byte FailureCategory
        {
            // For a failure type byte of 0x9A this returns 0x9, and FailureSubType returns 0xA.
            get { return (byte)(this.LowByte >> 4); }
        }

        /// <summary>
        /// Gets sub-type of failure category.
        /// </summary>
        public byte FailureSubType
        {
            get { return (byte)(this.LowByte & 0xF); }
        }

        /// <summary>
        /// <para>Gets or sets the third byte value of the DTC ID which indicates information about the type of error found.</para>
        /// <para>
        /// The contents of the byte value shall be encoded based on the error type.<br/>
        /// SAE J2012-DA shall list all the valid failure types.
        /// </para>
        /// </summary>
        public byte FailureTypeByte
        {
            get { return LowByte; }
            set { LowByte = value; }
        }

        /// <summary>
        /// Gets string representation.
        /// </summary>
        /// <returns>
        /// The 24-bit DTC value as a hexadecimal string prefixed with "0x".
        /// </returns>
        public override string ToString()
        {
            // Lowercase hex with two digits per byte, so bytes 0x0A, 0x0B, 0x0C print as
            // "0x0a0b0c".
            return string.Format(
                "0x{0:x2}{1:x2}{2:x2}",
                HighByte,
                MiddleByte,
                LowByte);
        }

        /// <summary>
        /// Determines if an object is identical to this one.
        /// </summary>
        /// <param name="obj">The object to compare to.</param>
        /// <returns>True if equal, false otherwise.</returns>
        public override bool Equals(object obj)
        {
            // A null or non-Dtc argument fails the type test, so false is returned without
            // unboxing.
            return ((obj is Dtc)
                && (this == (Dtc)obj));
        }

        /// <summary>
        /// Gets hash code for object instance.
        /// </summary>
        /// <returns>Hash code generated from the data in this container.</returns>
        public override int GetHashCode()
        {
            // The three bytes never overlap in the sum, so the hash equals the packed 24-bit value
            // and differs for every distinct code.
            return (HighByte << 16) + (MiddleByte << 8) + LowByte;
        }

        /// <summary>
        /// Compares two instances of this class for value equality.
        /// </summary>
        /// <param name="a">Left hand argument.</param>
        /// <param name="b">Right hand argument.</param>
        /// <returns>True if the two objects contain equal values.</returns>
        public static bool operator ==(Dtc a, Dtc b)
        {
            // All three bytes must match, so two codes for the same component with different
            // failure types are unequal.
            return (a.HighByte == b.HighByte)
                && (a.MiddleByte == b.MiddleByte)
                && (a.LowByte == b.LowByte);
        }

        /// <summary>
        /// Compares two instances of this class for value in-equality.
        /// </summary>
        /// <param name="a">Left hand argument.</param>
        /// <param name="b">Right hand argument.</param>
        /// <returns>True if the two objects do not contain equal values.</returns>
        public static bool operator !=(Dtc a, Dtc b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Gets or sets system category in the upper 4 bits of the high byte.
        /// </summary>
        /// <remarks>
        /// The leftmost four bits from the high byte ID.
        /// </remarks>
        public byte SystemCategory
        {
            get
            {
                // HighByte 0x52 gives 0x5, the nibble that ToCodedString renders as "C1".
                return (byte)((HighByte & 0xF0) >> 4);
            }

            set
            {
                // Only 0 to 15 fit in four bits, so larger values throw instead of losing their
                // upper bits.
                if ((value & 0xF0) != 0)
                {
                    throw new ArgumentException("SystemCategory value is too large.", "SystemCategory");
                }

                // Clearing the upper nibble first keeps the consecutive-number bits intact:
                // HighByte 0x12 with value 0x5 becomes 0x02 and then 0x52.
                this.HighByte = (byte)(this.HighByte & 0x0F);
                this.HighByte = (byte)(this.HighByte | ((value & 0x0F) << 4));
            }
        }

        /// <summary>
        /// Gets or sets consecutive number in last 4 bits of high byte and all 8 bits of middle
        /// byte.
        /// </summary>
        /// <remarks>
        /// The last 12 bits from the high byte and middle byte ID.
        /// </remarks>
        public UInt16 ConsecutiveNumber
        {
            get
            {
                // The low nibble of HighByte supplies bits 8-11, so HighByte 0x52 and MiddleByte
                // 0x34 give 0x234.
                return (UInt16)(((UInt16)(this.HighByte & 0x0F) << 8) | (UInt16)this.MiddleByte);
            }

            set
            {
                if ((value & 0xF000) != 0)
                {
                    throw new ArgumentException("ConsecutiveNumber value is too large.", "ConsecutiveNumber");
                }

                // The category nibble is preserved while the twelve bits are split, so value 0x123
                // on HighByte 0x52 yields HighByte 0x51 and MiddleByte 0x23.
                this.HighByte = (byte)(this.HighByte & 0xF0);
                this.HighByte = (byte)(this.HighByte | ((value & 0x0F00) >> 8));
                this.MiddleByte = (byte)(value & 0x00FF);
            }
        }

        void IApciPlusXmlSerializable.ReadXml(XmlReader reader)
        {
            string value = null;

            // On an element the value comes from its "dtc" attribute. If that attribute is absent,
            // the element's text content, as written by WriteXml, is read instead.
            if (reader.NodeType == XmlNodeType.Element)
            {
                // Maintain the existing read from an attribute for backwards
                // compatibility with any existing configuration files
                value = reader.GetAttribute("dtc");
                if (value == null)
                {
                    value = reader.ReadElementContentAsString();
                }
            }
            else if (reader.NodeType == XmlNodeType.Attribute)
            {
                // On an attribute node, the attribute's own content is the value.
                value = reader.ReadContentAsString();
            }
            else
            {
                // Any other node type leaves the struct unchanged.
                return;
            }
            uint temp = 0;
            

            // The text must be hexadecimal digits, optionally padded with whitespace. "1A2B3C"
            // sets 0x1A, 0x2B and 0x3C, and bits beyond 24 are dropped; unparsable text leaves all
            // three bytes unchanged.
            if (UInt32.TryParse(value, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowHexSpecifier, null, out temp))
            {
                HighByte = (byte)(temp >> 16);
                MiddleByte = (byte)(temp >> 8);
                LowByte = (byte)temp;
            }
        }

        void IApciPlusXmlSerializable.WriteXml(XmlWriter writer)
        {
            // Text is written only while an element or attribute is open to receive it; in any
            // other writer state nothing is emitted.
            if ((writer.WriteState == WriteState.Element) || (writer.WriteState == WriteState.Attribute))
            {
                // Packs the bytes back into the 24-bit value that ReadXml parses and writes six
                // uppercase digits, so bytes 0x01, 0x02, 0x03 become "010203".
                uint temp = (uint)(HighByte << 16) + (uint)(MiddleByte << 8) + LowByte;
                writer.WriteString(string.Format("{0:X6}", temp));
            }
        }
    }
}
