/*
 * Base of the records that hold one value: scalar, enum, string and boolean. The value is the raw
 * (internal) value, read from and written to the record's bytes according to its primitive data
 * type and the byte order of the layout. A record that is a member of a bit field holds its value
 * in bits of the bit field instead of bytes of its own.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.ValueRecord;
using RecordType = Torronix.ApciPlus.Architecture.ValueRecord.RecordType;

namespace Torronix.ApciPlus.Tea2Plus.ValueRecord
{
    /// <summary>
    /// Turns a raw PrimitiveValue into bytes and back for each primitive data type, and decides
    /// where those bytes live. Value's getter and setter choose between the record's own storage
    /// and the bits of an owning bit field. Own storage is read and written through ReadCanonical
    /// and WriteCanonical with Decode and Encode; bit-field bits go through GetBits and SetBits
    /// with FromBits. Change notices follow the same split. Encode and Decode use big-endian order,
    /// reverse IEEE floats around BitConverter on little-endian machines, and pad strings with zero
    /// bytes or trim those bytes off.
    /// </summary>
    [Serializable]
    internal abstract class Tea2PlusPrimitiveRecord : Tea2PlusValueRecord, IPrimitiveRecord
    {
        /// <summary>
        /// ISO-8859-1 maps each character to one byte; the encoding is obtained once for all
        /// records.
        /// </summary>
        private static readonly Encoding IsoLatin1 = Encoding.GetEncoding("iso-8859-1");

        private PrimitiveDataType primitiveDataType;

        protected Tea2PlusPrimitiveRecord()
        {
        }

        protected Tea2PlusPrimitiveRecord(Tea2PlusValueRecord parent)
            : base(parent)
        {
        }

        /// <summary>
        /// The bit field this record is a member of, with the first bit and the number of bits it
        /// takes there; null for a record with bytes of its own.
        /// </summary>
        [JsonIgnore]
        internal Tea2PlusBitFieldRecord BitField { get; set; }

        /// <summary>
        /// StartBit and BitSize give the record's position and width in its bit field. They are
        /// serialized to JSON while BitField is not, so a deserialized record keeps the numbers but
        /// loses the link to its bit field.
        /// </summary>
        [JsonProperty]
        internal int StartBit { get; set; }

        [JsonProperty]
        internal int BitSize { get; set; }

        public override RecordType RecordType => RecordType.Primitive;

        public override bool IsPrimitive => true;

        public virtual PrimitiveDataType PrimitiveDataType
        {
            get { return primitiveDataType; }
            set { primitiveDataType = value; }
        }

        public abstract PrimitiveRecordType PrimitiveRecordType { get; }

        public virtual bool IsEnum => false;

        public virtual bool IsScalar => false;

        public virtual bool IsString => false;

        public virtual bool IsBool => false;

        public virtual bool IsDateTime => false;

        public abstract bool IsValid(PrimitiveValue value, out ValidationResult validationResult);

        public abstract bool IsValid(PrimitiveValue value, IParameterContext context, out ValidationResult validationResult);

        /// <summary>
        /// Follows from the data type: Signed16Bit gives 2, and types that SizeOf does not list
        /// give 0.
        /// </summary>
        public override int DataSize => SizeOf(PrimitiveDataType);

        /// <summary>
        /// Multi-byte numbers align to their own size, 4 for Unsigned32Bit, while single bytes,
        /// booleans and strings align to 1.
        /// </summary>
        internal override int NaturalPackingSize => IsByteOrderDependent ? DataSize : 1;

        /// <summary>
        /// The 8-bit types are not listed in IsNumeric, since a single byte has no byte order.
        /// </summary>
        internal override bool IsByteOrderDependent => IsNumeric(PrimitiveDataType);

        /// <summary>
        /// The raw value; null while the record holds no value.
        /// </summary>
        [JsonIgnore]
        public virtual PrimitiveValue Value
        {
            get
            {
                if (!HasValue)
                {
                    return null;
                }

                // A bit field member has no bytes of its own, so its value is cut out of the bit
                // field's bits.
                if (BitField != null)
                {
                    return FromBits(BitField.GetBits(StartBit, BitSize));
                }

                return Decode(ReadCanonical());
            }
            set
            {
                // A record whose definition is not built has no storage, so the write is refused.
                if (storage == null)
                {
                    throw new InvalidOperationException("The definition of the record is not built.");
                }

                // Read before writing, so the change notice is raised only when the value really
                // changes; setting the same value twice notifies once.
                PrimitiveValue previous = HasValue ? Value : null;
                if (BitField != null)
                {
                    // The value goes in as its ulong form, into BitSize bits starting at StartBit.
                    BitField.SetBits(StartBit, BitSize, (ulong)value);
                }
                else
                {
                    // Encoded to big-endian bytes, DataSize long, before WriteCanonical stores
                    // them.
                    WriteCanonical(Encode(value));
                }

                storage.HasValue = true;
                // A first write always raises the notice, because previous is null then.
                if (!EqualsWithNull(previous, value))
                {
                    SetValueChanged();
                }
            }
        }

        public override void SetValueChanged()
        {
            // A member's change is reported by its bit field, the record whose bytes actually
            // changed.
            if (BitField != null)
            {
                BitField.SetValueChanged();
            }
            else
            {
                base.SetValueChanged();
            }
        }

        /// <summary>
        /// A bit field member takes the value type that fits its bits.
        /// </summary>
        private PrimitiveValue FromBits(ulong bits)
        {
            // With bits 0b101, Unsigned8Bit gives (byte)5 and Boolean gives true. Signed and wider
            // types get the raw ulong with no sign extension, so bits 0b111 of a Signed8Bit member
            // read as 7, not -1.
            switch (PrimitiveDataType)
            {
                case PrimitiveDataType.Boolean:
                    return bits != 0;
                case PrimitiveDataType.Unsigned8Bit:
                    return (byte)bits;
                case PrimitiveDataType.Unsigned16Bit:
                    return (ushort)bits;
                case PrimitiveDataType.Unsigned32Bit:
                    return (uint)bits;
                default:
                    return bits;
            }
        }

        #region Byte coding

        /// <summary>
        /// The value of big-endian bytes.
        /// </summary>
        protected PrimitiveValue Decode(byte[] bytes)
        {
            switch (PrimitiveDataType)
            {
                case PrimitiveDataType.Boolean:
                    // An empty array reads as false instead of throwing, and any nonzero first
                    // byte is true.
                    return bytes.Length > 0 && bytes[0] != 0;
                case PrimitiveDataType.Unsigned8Bit:
                    return bytes[0];
                case PrimitiveDataType.Signed8Bit:
                    return (sbyte)bytes[0];
                case PrimitiveDataType.Unsigned16Bit:
                    // ToUnsigned reads the first size bytes, most significant first: {0x01,0x02}
                    // gives 258.
                    return (ushort)ToUnsigned(bytes, 2);
                case PrimitiveDataType.Signed16Bit:
                    // Narrowing keeps the two's complement bits: {0xFF,0xFE} gives 0xFFFE, which
                    // is -2 as a short.
                    return (short)ToUnsigned(bytes, 2);
                case PrimitiveDataType.Unsigned32Bit:
                    return (uint)ToUnsigned(bytes, 4);
                case PrimitiveDataType.Signed32Bit:
                    return (int)ToUnsigned(bytes, 4);
                case PrimitiveDataType.Unsigned64Bit:
                    return ToUnsigned(bytes, 8);
                case PrimitiveDataType.Signed64Bit:
                    return (long)ToUnsigned(bytes, 8);
                case PrimitiveDataType.IEEEFloat32Bit:
                    // LittleEndian turns the big-endian bytes into BitConverter's order before
                    // reading.
                    return BitConverter.ToSingle(LittleEndian(bytes, 4), 0);
                case PrimitiveDataType.IEEEFloat64Bit:
                    return BitConverter.ToDouble(LittleEndian(bytes, 8), 0);
                case PrimitiveDataType.Utf8:
                    // Trailing zero bytes that pad a fixed-length string are trimmed off.
                    return Encoding.UTF8.GetString(bytes).TrimEnd('\0');
                case PrimitiveDataType.Utf16:
                    return Encoding.BigEndianUnicode.GetString(bytes).TrimEnd('\0');
                case PrimitiveDataType.Iso8859_1:
                    return IsoLatin1.GetString(bytes).TrimEnd('\0');
                case PrimitiveDataType.DateTime:
                    // The 64 bits of DateTime.ToBinary, which carry both the ticks and the kind.
                    return DateTime.FromBinary((long)ToUnsigned(bytes, 8));
                default:
                    throw new NotSupportedException(string.Format("Primitive data type {0} can't be decoded.", PrimitiveDataType));
            }
        }

        /// <summary>
        /// The big-endian bytes of a value, DataSize long.
        /// </summary>
        protected byte[] Encode(PrimitiveValue value)
        {
            switch (PrimitiveDataType)
            {
                case PrimitiveDataType.Boolean:
                    // True is stored as 1 and false as 0.
                    return new[] { (byte)((bool)value ? 1 : 0) };
                case PrimitiveDataType.Unsigned8Bit:
                    return new[] { (byte)value };
                case PrimitiveDataType.Signed8Bit:
                    return new[] { (byte)(sbyte)value };
                case PrimitiveDataType.Unsigned16Bit:
                    return FromUnsigned((ushort)value, 2);
                case PrimitiveDataType.Signed16Bit:
                    // Signed values go through the unsigned type of the same width, which keeps
                    // their bits: -2 becomes 0xFFFE and then {0xFF,0xFE}.
                    return FromUnsigned((ushort)(short)value, 2);
                case PrimitiveDataType.Unsigned32Bit:
                    return FromUnsigned((uint)value, 4);
                case PrimitiveDataType.Signed32Bit:
                    return FromUnsigned((uint)(int)value, 4);
                case PrimitiveDataType.Unsigned64Bit:
                    return FromUnsigned((ulong)value, 8);
                case PrimitiveDataType.Signed64Bit:
                    return FromUnsigned((ulong)(long)value, 8);
                case PrimitiveDataType.IEEEFloat32Bit:
                    // BitConverter gives bytes in machine order; on little-endian machines they
                    // are turned to big-endian.
                    return LittleEndian(BitConverter.GetBytes((float)value), 4);
                case PrimitiveDataType.IEEEFloat64Bit:
                    return LittleEndian(BitConverter.GetBytes((double)value), 8);
                case PrimitiveDataType.Utf8:
                    // Fitted to DataSize: with DataSize 4, "AB" becomes {0x41,0x42,0,0}, and
                    // "ABCDEF" is cut to the bytes of "ABCD".
                    return Fit(Encoding.UTF8.GetBytes((string)value));
                case PrimitiveDataType.Utf16:
                    return Fit(Encoding.BigEndianUnicode.GetBytes((string)value));
                case PrimitiveDataType.Iso8859_1:
                    return Fit(IsoLatin1.GetBytes((string)value));
                case PrimitiveDataType.DateTime:
                    return FromUnsigned((ulong)((DateTime)value).ToBinary(), 8);
                default:
                    throw new NotSupportedException(string.Format("Primitive data type {0} can't be encoded.", PrimitiveDataType));
            }
        }

        private byte[] Fit(byte[] bytes)
        {
            // Zero-padded or cut to DataSize in a new array, so the input array is not kept.
            var result = new byte[DataSize];
            Array.Copy(bytes, result, Math.Min(bytes.Length, result.Length));
            return result;
        }

        /// <summary>
        /// Needs at least size bytes or throws IndexOutOfRangeException; any extra bytes are
        /// ignored.
        /// </summary>
        private static ulong ToUnsigned(byte[] bytes, int size)
        {
            ulong result = 0;
            for (int i = 0; i < size; i++)
            {
                result = (result << 8) | bytes[i];
            }

            return result;
        }

        /// <summary>
        /// Fills from the last byte backwards, so the lowest byte ends up last: 258 with size 2
        /// gives {0x01,0x02}, and bits above size bytes are dropped.
        /// </summary>
        private static byte[] FromUnsigned(ulong value, int size)
        {
            var bytes = new byte[size];
            for (int i = size - 1; i >= 0; i--)
            {
                bytes[i] = (byte)value;
                value >>= 8;
            }

            return bytes;
        }

        /// <summary>
        /// Turns the bytes around when the machine is little-endian (BitConverter's order).
        /// </summary>
        private static byte[] LittleEndian(byte[] bytes, int size)
        {
            // Works on a copy of the first size bytes, so the caller's array is not reversed in
            // place.
            var copy = new byte[size];
            Array.Copy(bytes, copy, size);
            // On a big-endian machine the bytes already match BitConverter's order and are left as
            // they are.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(copy);
            }

            return copy;
        }

        /// <summary>
        /// True for the types whose bytes depend on byte order; DateTime counts because it is
        /// stored as a 64-bit number.
        /// </summary>
        internal static bool IsNumeric(PrimitiveDataType dataType)
        {
            switch (dataType)
            {
                case PrimitiveDataType.Unsigned16Bit:
                case PrimitiveDataType.Signed16Bit:
                case PrimitiveDataType.Unsigned32Bit:
                case PrimitiveDataType.Signed32Bit:
                case PrimitiveDataType.Unsigned64Bit:
                case PrimitiveDataType.Signed64Bit:
                case PrimitiveDataType.IEEEFloat32Bit:
                case PrimitiveDataType.IEEEFloat64Bit:
                case PrimitiveDataType.DateTime:
                    return true;
                default:
                    return false;
            }
        }

        internal static int SizeOf(PrimitiveDataType dataType)
        {
            switch (dataType)
            {
                case PrimitiveDataType.Boolean:
                case PrimitiveDataType.Unsigned8Bit:
                case PrimitiveDataType.Signed8Bit:
                    return 1;
                case PrimitiveDataType.Unsigned16Bit:
                case PrimitiveDataType.Signed16Bit:
                    return 2;
                case PrimitiveDataType.Unsigned32Bit:
                case PrimitiveDataType.Signed32Bit:
                case PrimitiveDataType.IEEEFloat32Bit:
                    return 4;
                case PrimitiveDataType.Unsigned64Bit:
                case PrimitiveDataType.Signed64Bit:
                case PrimitiveDataType.IEEEFloat64Bit:
                case PrimitiveDataType.DateTime:
                    return 8;
                // Strings and any other type not listed have no fixed size here and give 0.
                default:
                    return 0;
            }
        }

        #endregion Byte coding
    }
}
