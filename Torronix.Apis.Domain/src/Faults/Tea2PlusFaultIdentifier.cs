/*
 * Models a three-byte Tea2Plus trouble code. The high byte holds a four-bit system category and
 * the top four bits of a twelve-bit consecutive number, the middle byte holds that number's low
 * eight bits, and a third byte gives the failure type. The bytes can be passed directly, taken
 * from the low 24 bits of a uint, or packed from a category string such as "C1" plus a consecutive
 * value. Every derived property and ToString decodes from the stored bytes, and equality and
 * hashing use only those three bytes.
 */
using System;
using System.Text;

namespace Torronix.Apis.Domain.Faults
{
    public class Tea2PlusFaultIdentifier : IFaultIdentifier
    {
        public byte HighByte { get; }
        public byte MiddleByte { get; }
        public byte FailureTypeByte { get; }

        /// <summary>
        /// High nibble of HighByte, 0 to 15; for example 0x4A gives 4.
        /// </summary>
        public byte SystemCategory => (byte)((HighByte & 0xf0) >> 4);
        /// <summary>
        /// Low nibble of HighByte placed above MiddleByte gives a 12-bit value; 0x4A and 0x12 give
        /// 0xA12.
        /// </summary>
        public UInt16 ConsecutiveNumber => (UInt16)(((HighByte & 0x0f) << 8) | (MiddleByte));
        /// <summary>
        /// The failure type byte splits into nibbles: 0x34 gives category 3 and subtype 4.
        /// </summary>
        public byte FailureCategory => (byte)(FailureTypeByte >> 4);
        public byte FailureSubType => (byte)(FailureTypeByte & 0x0F);
        /// <summary>
        /// Both bytes as one 16-bit value, for example 0x4A12. The display value below decodes this
        /// value rather than the two properties above, with the same result.
        /// </summary>
        public UInt16 FailureComponentIdentifier => (UInt16)((HighByte << 8) | (MiddleByte));
        public string FailureComponentIdentifierDisplayValue
        {
            get
            {
                var systemCategory = (FailureComponentIdentifier & 0xF000) >> 12;
                var consecutiveNumber = FailureComponentIdentifier & 0x0FFF;

                StringBuilder strBuilder = new StringBuilder();

                // Each block of four category values gets a letter, and the digit after it is the
                // offset within that block: 0-3 is P, 4-7 is C, 8-11 is B and 12-15 is U. So
                // 0x4A12 becomes C0 followed by A12.
                if (systemCategory < 4)
                {
                    strBuilder.Append("P");
                    strBuilder.Append(string.Format("{0:X1}", systemCategory));
                }
                else if(systemCategory < 8)
                {
                    strBuilder.Append("C");
                    strBuilder.Append(string.Format("{0:X1}", systemCategory - 4));
                }
                else if(systemCategory < 12)
                {
                    strBuilder.Append("B");
                    strBuilder.Append(string.Format("{0:X1}", systemCategory - 8));
                }
                else
                {
                    strBuilder.Append("U");
                    strBuilder.Append(string.Format("{0:X1}", systemCategory - 12));
                }

                // Three uppercase hex digits keep leading zeros, so consecutive number 0x012
                // prints as 012.
                strBuilder.Append(string.Format("{0:X3}", consecutiveNumber));
                return strBuilder.ToString();
            }
        }

        /// <summary>
        /// Set only by the four-argument constructor and null otherwise. It takes no part in Equals
        /// or GetHashCode, so identifiers that differ only in Doid are equal.
        /// </summary>
        public string Doid { get; private set; }

        public Tea2PlusFaultIdentifier(byte highByte, byte middleByte, byte failureTypeByte)
        {
            HighByte = highByte;
            MiddleByte = middleByte;
            FailureTypeByte = failureTypeByte;
        }

        public Tea2PlusFaultIdentifier(byte highByte, byte middleByte, byte failureTypeByte, string doid)
            : this(highByte, middleByte, failureTypeByte)
        {
            Doid = doid;
        }

        /// <summary>
        /// Takes bits 16-23, 8-15 and 0-7 and drops anything above bit 23, so 0xFF4A1234 and
        /// 0x4A1234 give the same identifier.
        /// </summary>
        public Tea2PlusFaultIdentifier(uint dtc)
        {
            HighByte = (byte)(dtc >> 0x10);
            MiddleByte = (byte)(dtc >> 0x08);
            FailureTypeByte = (byte)dtc;
        }

        /// <summary>
        /// HighByte is packed from the category and the top four bits of the consecutive value, and
        /// MiddleByte keeps its low eight bits. For example, "C1" with 0x0A12 gives 0x5A and 0x12.
        /// </summary>
        public Tea2PlusFaultIdentifier(string systemCodeCategory, UInt16 consecutiveValue, byte failureTypeByte)
        {
            HighByte = CalculateHighByte(systemCodeCategory, consecutiveValue);
            MiddleByte = (byte)(consecutiveValue & 0x00FF);
            FailureTypeByte = failureTypeByte;
        }

        public override bool Equals(object obj)
        {
            if (obj is Tea2PlusFaultIdentifier other)
            {
                return (HighByte == other.HighByte && MiddleByte == other.MiddleByte && FailureTypeByte == other.FailureTypeByte);
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // Packs the bytes into 24 bits, so unequal identifiers never share a hash; 0x4A, 0x12,
            // 0x34 hashes to 0x4A1234, the same value the uint constructor accepts.
            return (HighByte << 16) + (MiddleByte << 8) + FailureTypeByte;
        }

        /// <summary>
        /// Prints the display code, the failure type byte, then the raw bytes in lowercase hex;
        /// 0x4A, 0x12, 0x34 gives "C0A12 FTB 34 (0x4a1234)".
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "{0} FTB {1:X2} (0x{2:x2}{3:x2}{4:x2})",
                FailureComponentIdentifierDisplayValue,
                FailureTypeByte,
                HighByte,
                MiddleByte,
                FailureTypeByte
            );
        }

        /// <summary>
        /// Checks run in this order: trimmed length must be exactly two, the consecutive value must
        /// fit 12 bits, the letter must be P, C, B or U, and the digit must be 0 to 3. Each failure
        /// throws ArgumentException.
        /// </summary>
        byte CalculateHighByte(string category, UInt16 consecutiveValue)
        {
            // The letter occupies the top two bits: P is 00, C is 01, B is 10 and U is 11.
            const byte packedBitsforP = 0x00;
            const byte packedBitsforC = 0x40;
            const byte packedBitsforB = 0x80;
            const byte packedBitsforU = 0xC0;

            byte value = 0;

            var trimmed = category.Trim();

            if (trimmed.Length != 2)
            {
                throw new ArgumentException("Invalid length of Code Category", nameof(category));
            }

            // Values of 0x1000 and above would spill into the category bits, so they are rejected
            // rather than truncated.
            if ((consecutiveValue & 0xF000) != 0)
            {
                throw new ArgumentException("Consecutive value is too large", nameof(consecutiveValue));
            }

            switch (trimmed[0]) //firstChar
            {
                case 'P': value = packedBitsforP; break;
                case 'C': value = packedBitsforC; break;
                case 'B': value = packedBitsforB; break;
                case 'U': value = packedBitsforU; break;
                default: throw new ArgumentException("Invalid Code Category", nameof(category));
            }

            // Parses the single character after the letter; a value above 3 would not fit in the
            // two bits between the letter and the consecutive number.
            if (!byte.TryParse(trimmed.Substring(1), out var systemIdbits) || systemIdbits > 0x03)
            {
                throw new ArgumentException("Invalid Code Category", nameof(category));
            }

            // Letter bits fill bits 6-7, the digit fills bits 4-5 and the consecutive number's top
            // nibble fills bits 0-3: "C1" with 0x0A12 gives 0x40 | 0x10 | 0x0A = 0x5A.
            value = (byte)(value | systemIdbits << 4);
            value = (byte)(value | (consecutiveValue & 0x0F00) >> 8);
            return value;
        }
    }
}
