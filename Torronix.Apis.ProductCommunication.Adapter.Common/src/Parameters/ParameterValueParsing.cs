/*
 * Turns value records from the product-communication layer into domain values (GetValue) and their
 * describing metadata (GetMetadata). Both entry points switch on the record's runtime interface
 * and hand off to one Create method per kind. Struct, array, axis and matrix records recurse back
 * into the same entry point for their members or elements, so a nested record becomes a tree of
 * values or metadata. Scalar metadata may arrive as typed boxed numbers or as strings; strings are
 * parsed either by culture-tolerant helpers or by the record's declared primitive data type.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.Common.Parameters
{
    using Torronix.Apis.Domain.Parameters.Values;
    using ValueRecord = Torronix.ApciPlus.Architecture.ValueRecord;
    using MetaData = Torronix.Apis.Domain.Parameters.MetaData;
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Globalization;
    using Torronix.Apis.Domain.Parameters;
    using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;

    class ParameterValueParsing
    {

        /// <summary>
        /// Parses a ValueRecord into a Value
        /// </summary>
        /// <param name="valueRecord">The record to parse</param>
        /// <returns />
        public IValue GetValue(ValueRecord.IValueRecord valueRecord)
        {
            // Starts as null so a record whose runtime type matches none of the cases below is
            // returned as null rather than throwing.
            IValue value = null;

            // A missing record or one without a value gives null before any dispatch. For
            // container kinds this check runs again on every member and element through recursion,
            // so null entries can appear inside struct dictionaries and element lists.
            if (valueRecord == null || !valueRecord.HasValue)
            {
                return null;
            }

            // Type patterns are tried top to bottom, and the first interface the record implements
            // wins. A record implementing several of these interfaces is handled by the earliest
            // listed case.
            switch (valueRecord)
            {
                case ValueRecord.IBlobRecord blobRecord:
                    value = CreateBlobValue(blobRecord);
                    break;
                case ValueRecord.IScalarRecord scalarRecord:
                    value = CreateScalarValue(scalarRecord);
                    break;
                case ValueRecord.IEnumRecord enumRecord:
                    value = CreateEnumValue(enumRecord);
                    break;
                case ValueRecord.IStringRecord stringRecord:
                    value = CreateStringValue(stringRecord);
                    break;
                case ValueRecord.IBitFieldRecord bitFieldRecord:
                    value = CreateBitfieldValue(bitFieldRecord);
                    break;
                case ValueRecord.IBoolRecord boolRecord:
                    value = CreateBoolValue(boolRecord);
                    break;
                case ValueRecord.IArrayRecord arrayRecord:
                    value = CreateArrayValue(arrayRecord);
                    break;
                case ValueRecord.IStructRecord structRecord:
                    value = CreateStructValue(structRecord);
                    break;
                case ValueRecord.IMatrixRecord matrixRecord:
                    value = CreateMatrixValue(matrixRecord);
                    break;
                case ValueRecord.IAxisRecord axisRecord:
                    value = CreateAxisValue(axisRecord);
                    break;
            }

            return value;
        }

        /// <summary>
        /// Unlike GetValue, this has no HasValue check, because metadata describes the record's
        /// shape rather than its content. A null record matches no type pattern and yields null.
        /// </summary>
        protected MetaData.IMetaData GetMetadata(ValueRecord.IValueRecord value)
        {
            MetaData.IMetaData metaData = null;

            switch (value)
            {
                case ValueRecord.IScalarRecord scalarRecord:
                    metaData = CreateScalarMetaData(scalarRecord);
                    break;
                case ValueRecord.IEnumRecord enumRecord:
                    metaData = CreateEnumMetaData(enumRecord);
                    break;
                case ValueRecord.IStringRecord stringRecord:
                    metaData = CreateStringMetaData(stringRecord);
                    break;
                case ValueRecord.IBitFieldRecord bitFieldRecord:
                    metaData = CreateBitfieldMetaData(bitFieldRecord);
                    break;
                case ValueRecord.IBlobRecord blobRecord:
                    metaData = CreateBlobMetaData(blobRecord);
                    break;
                // Bool records carry no metadata, so null is returned for them on purpose, as it
                // is for any type not listed.
                case ValueRecord.IBoolRecord _:
                    break;
                case ValueRecord.IArrayRecord arrayRecord:
                    metaData = CreateArrayMetaData(arrayRecord);
                    break;
                case ValueRecord.IAxisRecord axisRecord:
                    metaData = CreateAxisMetadata(axisRecord);
                    break;
                case ValueRecord.IStructRecord structRecord:
                    metaData = CreateStructMetaData(structRecord);
                    break;
                case ValueRecord.IMatrixRecord matrixRecord:
                    metaData = CreateMatrixMetaData(matrixRecord);
                    break;
            }

            return metaData;
        }

        protected IValue CreateBoolValue(ValueRecord.IBoolRecord boolRecord)
        {
            // The direct cast unboxes, so it throws InvalidCastException unless the record's value
            // object is a boxed bool.
            return new BoolValue((bool)boolRecord.Value.Value);
        }

        protected IValue CreateEnumValue(ValueRecord.IEnumRecord enumRecord)
        {
            // Convert.ToInt64 accepts any numeric or numeric-string value. For example, a boxed
            // byte 3 becomes EnumValue(3L), so enum values are stored as long whatever their wire
            // width.
            return new EnumValue(Convert.ToInt64(enumRecord.Value.Value));
        }

        protected MetaData.IMetaData CreateEnumMetaData(ValueRecord.IEnumRecord enumRecord)
        {
            // Each key is normalised to long in the same way as CreateEnumValue, so a value can be
            // looked up by its numeric key. Only the Identifier is kept from each entry, and the
            // caption is dropped. If two keys convert to the same long, ToDictionary throws
            // ArgumentException.
            return new MetaData.EnumMetaData(enumRecord.EnumIdentifierAndCaptions.ToDictionary(e => Convert.ToInt64(e.Key.Value), e => e.Value.Identifier));
        }

        private MetaData.BlobMetaData CreateBlobMetaData(ValueRecord.IBlobRecord blobRecord)
        {
            return new MetaData.BlobMetaData(blobRecord.DataSize);
        }

        private MetaData.StructMetaData CreateStructMetaData(ValueRecord.IStructRecord structRecord)
        {
            // Each member's metadata is built by recursing into GetMetadata, so nested structs
            // produce nested StructMetaData. A bool member maps to a null entry rather than being
            // omitted.
            return new MetaData.StructMetaData(structRecord.Members.ToDictionary(m => m.Key, m => GetMetadata(m.Value.ValueRecord)));
        }

        private MetaData.ArrayMetaData CreateArrayMetaData(ValueRecord.IArrayRecord arrayRecord)
        {
            // The element type record is described once for the whole array rather than once per
            // element, so every element shares this metadata.
            var elementType = GetMetadata(arrayRecord.ElementType);
            return new MetaData.ArrayMetaData(arrayRecord.Size, elementType, arrayRecord.AxisParameterCode);
        }

        private MetaData.AxisMetaData CreateAxisMetadata(ValueRecord.IAxisRecord axisRecord)
        {
            var metadata = GetMetadata(axisRecord.ElementType);
            // The record's Axis value is cast to AxisType by its numeric value, so both enums must
            // keep matching numbering.
            return new MetaData.AxisMetaData(axisRecord.Size, metadata, (MetaData.AxisType)axisRecord.Axis);
        }

        private MetaData.IMetaData CreateMatrixMetaData(ValueRecord.IMatrixRecord matrixRecord)
        {
            MetaData.IMetaData metadata;

            // Leaf and non-leaf dimension records both expose ElementType but through separate
            // interfaces, so each case casts to its own interface. A non-leaf dimension's
            // ElementType can itself be another matrix record, which recurses until a leaf is
            // reached.
            switch (matrixRecord)
            {
                case ValueRecord.IMatrixDimensionLeafRecord _:
                    metadata = GetMetadata(((ValueRecord.IMatrixDimensionLeafRecord)matrixRecord).ElementType);
                    break;
                case ValueRecord.IMatrixDimensionRecord _:
                    metadata = GetMetadata(((ValueRecord.IMatrixDimensionRecord)matrixRecord).ElementType);
                    break;
                default:
                    // Any other IMatrixRecord implementation cannot be described here, and its
                    // concrete type name is put in the message.
                    throw new NotSupportedException($"IMatrixRecord must be either IMatrixDimensionLeafRecord or IMatrixDimensionRecord. It is {matrixRecord.GetType().FullName}");
            }

            return new MetaData.MatrixMetaData(metadata, matrixRecord.AxisParameterCode);
        }

        protected IValue CreateStringValue(ValueRecord.IStringRecord stringRecord)
        {
            // An explicit cast on the record, not on a Value property, so it relies on a
            // conversion defined by IStringRecord's implementation.
            var valueStr = (string)stringRecord.Value;

            return new StringValue(valueStr);
        }

        protected MetaData.IMetaData CreateStringMetaData(ValueRecord.IStringRecord stringRecord)
        {
            string stringConversion;
            // The primitive type picks the encoding name handed to StringMetaData. Only the three
            // text encodings are accepted here; any other type, including numeric ones, is
            // rejected.
            switch (stringRecord.PrimitiveDataType)
            {
                case ValueRecord.PrimitiveDataType.Utf8:
                    stringConversion = "utf8";
                    break;
                case ValueRecord.PrimitiveDataType.Utf16:
                    stringConversion = "utf16";
                    break;
                case ValueRecord.PrimitiveDataType.Iso8859_1:
                    stringConversion = "iso8859_1";
                    break;
                default:
                    throw new ParameterParsingException("Conversion Error: Unrecognized Data Type for String-conversion.");
            }
            return new MetaData.StringMetaData(stringRecord.DataSize, stringConversion);
        }

        protected IValue CreateScalarValue(ValueRecord.IScalarRecord scalarRecord)
        {
            // Unit caption and id are read before the switch, so every scalar value carries its
            // unit whatever its numeric type.
            var unit = scalarRecord.Unit.Caption;
            var unitId = scalarRecord.Unit.Id;

            // Matches on the exact boxed runtime type, so the generic argument of ScalarValue
            // follows the wire type. For example, a boxed ushort 500 becomes
            // ScalarValue<ushort>(500, unit, unitId). No widening or conversion takes place.
            switch (scalarRecord.Value.Value)
            {
                case sbyte v: return new ScalarValue<sbyte>(v, unit, unitId);
                case byte v: return new ScalarValue<byte>(v, unit, unitId);
                case ushort v: return new ScalarValue<ushort>(v, unit, unitId);
                case ulong v: return new ScalarValue<ulong>(v, unit, unitId);
                case long v: return new ScalarValue<long>(v, unit, unitId);
                case short v: return new ScalarValue<short>(v, unit, unitId);
                case uint v: return new ScalarValue<uint>(v, unit, unitId);
                case int v: return new ScalarValue<int>(v, unit, unitId);
                case double v: return new ScalarValue<double>(v, unit, unitId);
                case float v: return new ScalarValue<float>(v, unit, unitId);

                default:
                    // Reached for any other boxed type, including decimal, char, string or null.
                    throw new ParameterParsingException($"Conversion Error: Unrecognized data type ({scalarRecord.Value.Type}) for Scalars.");
            }
        }

        protected MetaData.IMetaData CreateScalarMetaData(ValueRecord.IScalarRecord scalarRecord)
        {
            var unit = scalarRecord.Unit.Caption;
            var unitId = scalarRecord.Unit.Id;
            var numberOfDecimals = scalarRecord.NumberOfDecimals;
            // The null-conditional operator leaves both formula ids null when the record has no
            // CompuMethod. It does not guard a CompuMethod whose formula objects are themselves
            // null.
            var internalToPhysicalFormulaId = scalarRecord.CompuMethod?.InternalToPhysicalFormula.Id;
            var physicalToInternalFormulaId = scalarRecord.CompuMethod?.PhysicalToInternalFormula.Id;
            // The numeric type is decided by MaxValue alone. The integer cases unbox MinValue
            // directly, so MinValue must box exactly the same type or the cast throws
            // InvalidCastException.
            switch (scalarRecord.MaxValue.Value)
            {
                case sbyte _:
                    return new MetaData.ScalarMetaData<sbyte>(unit, numberOfDecimals, (sbyte)scalarRecord.MinValue.Value, (sbyte)scalarRecord.MaxValue.Value, unitId, internalToPhysicalFormulaId, physicalToInternalFormulaId);
                case byte _:
                    return new MetaData.ScalarMetaData<byte>(unit, numberOfDecimals, (byte)scalarRecord.MinValue.Value, (byte)scalarRecord.MaxValue.Value, unitId, internalToPhysicalFormulaId, physicalToInternalFormulaId);
                case ushort _:
                    return new MetaData.ScalarMetaData<ushort>(unit, numberOfDecimals, (ushort)scalarRecord.MinValue.Value, (ushort)scalarRecord.MaxValue.Value, unitId, internalToPhysicalFormulaId, physicalToInternalFormulaId);
                case ulong _:
                    return new MetaData.ScalarMetaData<ulong>(unit, numberOfDecimals, (ulong)scalarRecord.MinValue.Value, (ulong)scalarRecord.MaxValue.Value, unitId, internalToPhysicalFormulaId, physicalToInternalFormulaId);
                case long _:
                    return new MetaData.ScalarMetaData<long>(unit, numberOfDecimals, (long)scalarRecord.MinValue.Value, (long)scalarRecord.MaxValue.Value, unitId, internalToPhysicalFormulaId, physicalToInternalFormulaId);
                case short _:
                    return new MetaData.ScalarMetaData<short>(unit, numberOfDecimals, (short)scalarRecord.MinValue.Value, (short)scalarRecord.MaxValue.Value, unitId, internalToPhysicalFormulaId, physicalToInternalFormulaId);
                case uint _:
                    return new MetaData.ScalarMetaData<uint>(unit, numberOfDecimals, (uint)scalarRecord.MinValue.Value, (uint)scalarRecord.MaxValue.Value, unitId, internalToPhysicalFormulaId, physicalToInternalFormulaId);
                case int _:
                    return new MetaData.ScalarMetaData<int>(unit, numberOfDecimals, (int)scalarRecord.MinValue.Value, (int)scalarRecord.MaxValue.Value, unitId, internalToPhysicalFormulaId, physicalToInternalFormulaId);
                case double _:
                    // Double and float go through ParseDouble and ParseFloat instead of direct
                    // casts. Those helpers also accept string bounds, but on this path only
                    // MaxValue is known to be typed, so a string MinValue is still parsed.
                    return new MetaData.ScalarMetaData<double>(unit, numberOfDecimals, ParseDouble(scalarRecord.MinValue.Value), ParseDouble(scalarRecord.MaxValue.Value), unitId, internalToPhysicalFormulaId, physicalToInternalFormulaId);
                case float _:
                    return new MetaData.ScalarMetaData<float>(unit, numberOfDecimals, ParseFloat(scalarRecord.MinValue.Value), ParseFloat(scalarRecord.MaxValue.Value), unitId, internalToPhysicalFormulaId, physicalToInternalFormulaId);
                case string _:
                    // When bounds arrive as text, the declared PrimitiveDataType decides the
                    // target type instead of the boxed runtime type.
                    return ParsingStrings(scalarRecord);
                default:
                    // GetType is called on MaxValue's value, so a null MaxValue value raises
                    // NullReferenceException here instead of this exception.
                    throw new ParameterParsingException($"Conversion Error: Unrecognized MetaData {scalarRecord.MaxValue.Value.GetType()} for Scalars.");
            }
        }

        private BlobValue CreateBlobValue(ValueRecord.IBlobRecord blobRecord)
        {
            return new BlobValue(blobRecord.Bytes);
        }

        private StructValue CreateStructValue(ValueRecord.IStructRecord structRecord)
        {
            // Members are converted recursively. A member without a value appears under its key
            // with a null value rather than being left out.
            return new StructValue(structRecord.Members.ToDictionary(m => m.Key, m => GetValue(m.Value.ValueRecord)));
        }

        private IValue CreateArrayValue(ValueRecord.IArrayRecord arrayRecord)
        {
            // The record enumerates its element records, and each is converted through GetValue.
            // The list therefore keeps the record's element count and order, with nulls for
            // elements that have no value.
            return new ArrayValue(arrayRecord.Select(GetValue).ToList());
        }

        private IValue CreateAxisValue(ValueRecord.IAxisRecord axisRecord)
        {
            // Converts the axis points the same way arrays are converted, one GetValue call per
            // enumerated element record.
            return new AxisValue(axisRecord.Select(GetValue).ToList());
        }

        private IValue CreateMatrixValue(ValueRecord.IMatrixRecord matrixRecord)
        {
            // A matrix record enumerates its children, and each child may be another matrix
            // dimension. GetValue routes each child back here, which builds nested MatrixValue
            // lists level by level.
            return new MatrixValue(matrixRecord.Select(GetValue).ToList());
        }

        private IValue CreateBitfieldValue(ValueRecord.IBitFieldRecord bitFieldRecord)
        {
            var segments = new Dictionary<string, BitSegment>();
            foreach (var member in bitFieldRecord.Members)
            {
                // Only the numeric value of each member's enum record is kept, converted to Int32.
                // A value outside the int range makes Convert throw OverflowException, and a
                // duplicate member name makes Add throw ArgumentException.
                segments.Add(member.Key, new BitSegment(Convert.ToInt32(member.Value.EnumRecord.Value.Value)));
            }
            return new BitfieldValue(segments);
        }

        private MetaData.IMetaData CreateBitfieldMetaData(ValueRecord.IBitFieldRecord bitFieldRecord)
        {
            var segments = new Dictionary<string, MetaData.BitSegmentMetaData>();

            foreach (var memberAndValue in bitFieldRecord.Members)
            {
                // A fresh map is built for every segment, keyed by numeric value with the
                // identifier as the entry. It is the inverse of EnumValuesByIdentifier, so two
                // identifiers with the same number make Add throw.
                var enumValues = new Dictionary<int, string>();

                foreach (var entry in memberAndValue.Value.EnumRecord.EnumValuesByIdentifier)
                {
                    enumValues.Add((int)entry.Value, entry.Key);
                }

                var size = memberAndValue.Value.Size;
                // StartBit and Size together place the segment within the bitfield. For example,
                // StartBit 4 and Size 3 describe bits 4 to 6.
                var index = memberAndValue.Value.StartBit;

                var parameter = new MetaData.BitSegmentMetaData(enumValues, index, size);

                segments.Add(memberAndValue.Key, parameter);
            }


            return new MetaData.BitfieldMetaData(segments);
        }

        /// <exception cref="ParameterParsingException"></exception>
        private float ParseFloat(object obj)
        {
            // Strings are parsed, floats are returned as they are
            string strValue = obj as string;
            // A non-string argument skips the parsing branch. A boxed float is returned as is, and
            // anything else, including null or a boxed double, ends at the throw below.
            if (strValue != null)
            {
                // Try parsing string using Invariant Culture
                if (float.TryParse(strValue, NumberStyles.Any, CultureInfo.InvariantCulture, out float result))
                {
                    return result;
                }

                // Try parsing string using Current Culture
                if (float.TryParse(strValue, NumberStyles.Any, CultureInfo.CurrentCulture, out result))
                {
                    return result;
                }
            }
            else if (obj is float)
            {
                // its in correct format
                return (float)obj;
            }

            throw new ParameterParsingException("Conversion Error: Unable to parse float value.");
        }

        /// <exception cref="ParameterParsingException"></exception>
        private double ParseDouble(object obj)
        {
            // Strings are parsed, doubles are returned as they are
            string strValue = obj as string;
            // Same two-pass scheme as ParseFloat, but only a boxed double is accepted without
            // parsing. A boxed float or integer falls through to the throw.
            if (strValue != null)
            {
                // Try parsing string using Invariant Culture
                if (double.TryParse(strValue, NumberStyles.Any, CultureInfo.InvariantCulture, out double result))
                {
                    return result;
                }

                // Try parsing string using Current Culture
                if (double.TryParse(strValue, NumberStyles.Any, CultureInfo.CurrentCulture, out result))
                {
                    return result;
                }
            }
            else if (obj is double)
            {
                // its in correct format
                return (double)obj;
            }

            throw new ParameterParsingException("Conversion Error: Unable to parse float value.");
        }

        private MetaData.IMetaData ParsingStrings(ValueRecord.IScalarRecord scalarRecord)
        {
            var unit = scalarRecord.Unit.Caption;
            var unitId = scalarRecord.Unit.Id;
            var numberOfDecimals = scalarRecord.NumberOfDecimals;
            var internalToPhysicalFormulaId = scalarRecord.CompuMethod?.InternalToPhysicalFormula.Id;
            var physicalToInternalFormulaId = scalarRecord.CompuMethod?.PhysicalToInternalFormula.Id;

            // Both bounds are cast with a direct string cast. If MaxValue is a string but MinValue
            // is a boxed number, this throws InvalidCastException.
            string maxvalue = (string)scalarRecord.MaxValue.Value;
            string minvalue = (string)scalarRecord.MinValue.Value;

            // Unprefixed kinds map to unsigned types (Byte to byte, Short to ushort, Int to uint,
            // Long to ulong), and the Signed kinds map to signed types. The integer Parse calls
            // use the current culture and throw FormatException or OverflowException on text that
            // does not fit. For example, "-1" under Short fails.
            switch (scalarRecord.PrimitiveDataType)
            {
                case ValueRecord.PrimitiveDataType.Byte:
                    return new MetaData.ScalarMetaData<byte>(unit, numberOfDecimals, byte.Parse(minvalue), byte.Parse(maxvalue), unitId, internalToPhysicalFormulaId, physicalToInternalFormulaId);
                case ValueRecord.PrimitiveDataType.Short:
                    return new MetaData.ScalarMetaData<ushort>(unit, numberOfDecimals, ushort.Parse(minvalue), ushort.Parse(maxvalue), unitId, internalToPhysicalFormulaId, physicalToInternalFormulaId);
                case ValueRecord.PrimitiveDataType.Int:
                    return new MetaData.ScalarMetaData<uint>(unit, numberOfDecimals, uint.Parse(minvalue), uint.Parse(maxvalue), unitId, internalToPhysicalFormulaId, physicalToInternalFormulaId);
                case ValueRecord.PrimitiveDataType.Long:
                    return new MetaData.ScalarMetaData<ulong>(unit, numberOfDecimals, ulong.Parse(minvalue), ulong.Parse(maxvalue), unitId, internalToPhysicalFormulaId, physicalToInternalFormulaId);
                case ValueRecord.PrimitiveDataType.SignedByte:
                    return new MetaData.ScalarMetaData<sbyte>(unit, numberOfDecimals, sbyte.Parse(minvalue), sbyte.Parse(maxvalue), unitId, internalToPhysicalFormulaId, physicalToInternalFormulaId);
                case ValueRecord.PrimitiveDataType.SignedShort:
                    return new MetaData.ScalarMetaData<short>(unit, numberOfDecimals, short.Parse(minvalue), short.Parse(maxvalue), unitId, internalToPhysicalFormulaId, physicalToInternalFormulaId);
                case ValueRecord.PrimitiveDataType.SignedInt:
                    return new MetaData.ScalarMetaData<int>(unit, numberOfDecimals, int.Parse(minvalue), int.Parse(maxvalue), unitId, internalToPhysicalFormulaId, physicalToInternalFormulaId);
                case ValueRecord.PrimitiveDataType.SignedLong:
                    return new MetaData.ScalarMetaData<long>(unit, numberOfDecimals, long.Parse(minvalue), long.Parse(maxvalue), unitId, internalToPhysicalFormulaId, physicalToInternalFormulaId);
                case ValueRecord.PrimitiveDataType.Float:
                    // Floating-point bounds reuse the culture-tolerant helpers, so text such as
                    // "1.5e3" is accepted here. The integer cases above use plain Parse, which
                    // rejects exponent notation.
                    return new MetaData.ScalarMetaData<float>(unit, numberOfDecimals, ParseFloat(minvalue), ParseFloat(maxvalue), unitId, internalToPhysicalFormulaId, physicalToInternalFormulaId);
                case ValueRecord.PrimitiveDataType.Double:
                    return new MetaData.ScalarMetaData<double>(unit, numberOfDecimals, ParseDouble(minvalue), ParseDouble(maxvalue), unitId, internalToPhysicalFormulaId, physicalToInternalFormulaId);
                // PrimitiveDataType.Iso8859_1, PrimitiveDataType.Utf8 and PrimitiveDataType.Utf16 are excluded because they cannot be used to describe Scalars.
                // They can be used to describe a String Record or a Blob Record.
                default:
                    // The message reports MaxValue's runtime type, which is always string on this
                    // path, rather than the PrimitiveDataType that failed to match.
                    throw new ParameterParsingException($"ConversionError: Unable to parse MetaData type {scalarRecord.MaxValue.Value.GetType()}");
            }
        }
    }
}
