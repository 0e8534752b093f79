/*
 * Copies values from domain parameters into APCI parameter value records, matching each APCI
 * parameter to a domain parameter by code and then walking the value record tree.
 * SetParametersValue checks the match and drives the loop; SetValue dispatches on the record kind,
 * recursing into structs, arrays, axes and, through SetMatrixValue, matrices, and converts leaf
 * values with ToApciPrimitiveValue or ToApciStringValue. Records are changed in place, so the
 * returned parameters are the same objects as the input ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DomainParameters = Torronix.Apis.Domain.Parameters;
using ApciParameter = Torronix.ApciPlus.Architecture.Entities;
using DomainValues = Torronix.Apis.Domain.Parameters.Values;
using ApciValueRecord = Torronix.ApciPlus.Architecture.ValueRecord;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Parameters
{
    /// <inheritdoc />
    internal class SetApciParametersService : ISetApciParametersService
    {
        /// <inheritdoc />
        public IEnumerable<ApciParameter.IParameter> SetParametersValue(IEnumerable<DomainParameters.Parameter> parameterFilter, IEnumerable<ApciParameter.IParameter> apciParameters)
        {
            if (parameterFilter == null)
                throw new ArgumentNullException(nameof(parameterFilter));
            if (apciParameters == null)
                throw new ArgumentNullException(nameof(apciParameters));

            // Both inputs are materialised once, so the check and the copy loop see the same items
            // and the returned list holds the updated parameters.
            var enumerable = apciParameters.ToList();
            var parameterFilterList = parameterFilter.ToList();

            // Every APCI parameter needs a domain parameter with an equal code; extra domain
            // parameters are allowed and ignored. For example, codes A and B against filters A, B
            // and C pass, while A and D against A and B throw.
            if (!enumerable.All(a => parameterFilterList.Any(p => p.ParameterCode == a.Id.Code)))
            {
                var apciParametersIds = string.Join(", ", enumerable.Select(a => a.Id.Code));
                var parameterFilterIds = string.Join(", ", parameterFilterList.Select(p => p.ParameterCode));

                throw new ArgumentException("Not all apci parameters has a matching parameter filter. Apci parameter ids: " + apciParametersIds + ". ParameterFilter ids: " + parameterFilterIds);
            }

            foreach (var apciParameter in enumerable)
            {
                // If several filters share a code, the first one supplies the value.
                var filterParameter = parameterFilterList.First(p => p.ParameterCode == apciParameter.Id.Code);
                SetValue(filterParameter.Value, apciParameter.Value);
            }

            return enumerable;
        }

        /// <inheritdoc />
        public void SetValue(DomainValues.IValue domainValue, ApciValueRecord.IValueRecord apciValue)
        {
            // Cases are tested top to bottom, so a record matching more than one interface is
            // handled by the earliest case. Each case casts the domain value to the matching
            // domain type, so a domain value of another kind throws an InvalidCastException.
            switch (apciValue)
            {
                case ApciValueRecord.IStructRecord structRecord:
                {
                    var structValue = (DomainValues.StructValue)domainValue;

                    foreach (var member in structRecord.Members)
                    {
                        // Struct members absent from the domain value keep their current record
                        // value; domain keys with no matching member are ignored.
                        if (structValue.Value.ContainsKey(member.Key))
                        {
                            var memberValue = structValue.Value[member.Key];
                            SetValue(memberValue, member.Value.ValueRecord);
                        }
                    }

                    break;
                }

                case ApciValueRecord.IArrayRecord arrayRecord:
                {
                    var arrValue = (DomainValues.ArrayValue) domainValue;

                    // The loop length comes from the record's Size, so the domain array must hold
                    // at least that many items; extra domain items are not copied.
                    for (var i = 0; i < arrayRecord.Size; i++)
                    {
                        var arrayRecordValue = arrayRecord[i];
                        var arrValueValue = arrValue.Value[i];
                        SetValue(arrValueValue, arrayRecordValue);
                    }

                    break;
                }

                case ApciValueRecord.IBlobRecord blobRecord:
                {
                    var blobValue = (DomainValues.BlobValue)domainValue;
                    // The domain bytes are assigned with no length check against the record.
                    blobRecord.Bytes = blobValue.Value;

                    break;
                }

                case ApciValueRecord.IBitFieldRecord bitfieldRecord:
                {
                    var bitfieldValue = (DomainValues.BitfieldValue)domainValue;

                    foreach (var member in bitfieldRecord.Members)
                    {
                        if (bitfieldValue.Value.ContainsKey(member.Key))
                        {
                            // Each present bitfield member is written through its enum record,
                            // with the domain member's value cast explicitly to PrimitiveValue;
                            // members missing from the domain value are left unchanged.
                            member.Value.EnumRecord.Value = (ApciValueRecord.PrimitiveValue)bitfieldValue.Value[member.Key].Value;
                        }
                    }

                    break;
                }

                case ApciValueRecord.IBoolRecord boolRecord:
                {
                    // Booleans, enums and scalars share ToApciPrimitiveValue, which picks the
                    // conversion from the domain value's runtime type, not from the record kind.
                    boolRecord.Value = ToApciPrimitiveValue(domainValue);
                    break;
                }

                case ApciValueRecord.IEnumRecord enumRecord:
                {
                    enumRecord.Value = ToApciPrimitiveValue(domainValue);
                    break;
                }
                    
                case ApciValueRecord.IScalarRecord scalarRecord:
                {
                    scalarRecord.Value = ToApciPrimitiveValue(domainValue);
                    break;
                }

                case ApciValueRecord.IStringRecord stringRecord:
                {
                    // String records carry a primitive data type, and the text is parsed into it;
                    // see ToApciStringValue.
                    stringRecord.Value = ToApciStringValue((DomainValues.StringValue)domainValue, stringRecord.PrimitiveDataType);
                    break;
                }

                case ApciValueRecord.IMatrixRecord matrixRecord:
                {
                    SetMatrixValue((DomainValues.MatrixValue)domainValue, matrixRecord);
                    break;
                }

                case ApciValueRecord.IAxisRecord axisRecord:
                {
                    var axisValue = (DomainValues.AxisValue)domainValue;
                    for (var i = 0; i < axisRecord.Size; i++)
                    {
                        var axisItem = axisRecord[i];
                        // The axis value is indexed through its ArrayValue form, as in the array
                        // case, over the record's Size.
                        var valueItem = ((DomainValues.ArrayValue)axisValue).Value[i];
                        SetValue(valueItem, axisItem);
                    }
                    break;
                }

                default:
                    throw new ArgumentOutOfRangeException(nameof(apciValue));
            }
        }

        private void SetMatrixValue(DomainValues.MatrixValue domainValue, ApciValueRecord.IMatrixRecord matrixRecord)
        {
            // The domain matrix sets the loop length, so the record must have an entry for each of
            // its items. Each element goes back through SetValue, which routes a nested matrix
            // record here again, so the walk descends one dimension per call until it reaches leaf
            // records.
            for (var i = 0; i < domainValue.Value.Count; i++)
            {
                if (matrixRecord is ApciValueRecord.IMatrixDimensionRecord matrixDimensionRecord)
                {
                    var subRecord = matrixDimensionRecord[i];
                    SetValue(domainValue.Value[i], subRecord);
                }
                else if (matrixRecord is ApciValueRecord.IMatrixDimensionLeafRecord matrixDimensionLeafRecord)
                {
                    var leafRecord = matrixDimensionLeafRecord[i];
                    SetValue(domainValue.Value[i], leafRecord);
                }
                else
                {
                    throw new NotSupportedException("IMatrixRecord must be either IMatrixDimensionLeafRecord or IMatrixDimensionRecord. It is " + matrixRecord.GetType().FullName);
                }
            }
        }

        private ApciValueRecord.PrimitiveValue ToApciStringValue(DomainValues.StringValue stringValue, ApciValueRecord.PrimitiveDataType primitiveDataType)
        {
            var valueAsString = stringValue.Value;

            // Conversions use the Convert methods with the current culture: for UInt16, "42"
            // becomes 42 and "abc" throws FormatException, while "300" as Byte throws
            // OverflowException. A null string yields zero, or DateTime.MinValue for DateTime.
            // Types without a case keep the text as it is.
            switch (primitiveDataType)
            {
                case ApciValueRecord.PrimitiveDataType.Byte:
                    return Convert.ToByte(valueAsString);

                case ApciValueRecord.PrimitiveDataType.UInt16:
                    return Convert.ToUInt16(valueAsString);

                case ApciValueRecord.PrimitiveDataType.UInt32:
                    return Convert.ToUInt32(valueAsString);

                case ApciValueRecord.PrimitiveDataType.UInt64:
                    return Convert.ToUInt64(valueAsString);

                case ApciValueRecord.PrimitiveDataType.SByte:
                    return Convert.ToSByte(valueAsString);

                case ApciValueRecord.PrimitiveDataType.Int16:
                    return Convert.ToInt16(valueAsString);

                case ApciValueRecord.PrimitiveDataType.Int32:
                    return Convert.ToInt32(valueAsString);

                case ApciValueRecord.PrimitiveDataType.Int64:
                    return Convert.ToInt64(valueAsString);

                case ApciValueRecord.PrimitiveDataType.Single:
                    return Convert.ToSingle(valueAsString);

                case ApciValueRecord.PrimitiveDataType.Double:
                    return Convert.ToDouble(valueAsString);

                case ApciValueRecord.PrimitiveDataType.DateTime:
                    return Convert.ToDateTime(valueAsString);

                default:
                    return valueAsString;
            }
        }

        private ApciValueRecord.PrimitiveValue ToApciPrimitiveValue(DomainValues.IValue value)
        {
            // Generic scalars match only their exact closed type, so for example a
            // ScalarValue<decimal> falls through to the ArgumentException; each return relies on
            // PrimitiveValue accepting that type through an implicit conversion.
            switch (value)
            {
                case DomainValues.ScalarValue<sbyte> sbyteValue:
                    return sbyteValue.Value;
                case DomainValues.ScalarValue<byte> byteValue:
                    return byteValue.Value;
                case DomainValues.ScalarValue<ushort> ushortValue:
                    return ushortValue.Value;
                case DomainValues.ScalarValue<ulong> ulongValue:
                    return ulongValue.Value;
                case DomainValues.ScalarValue<long> longValue:
                    return longValue.Value;
                case DomainValues.ScalarValue<short> shortValue:
                    return shortValue.Value;
                case DomainValues.ScalarValue<uint> uintValue:
                    return uintValue.Value;
                case DomainValues.ScalarValue<int> intValue:
                    return intValue.Value;
                case DomainValues.ScalarValue<double> doubleValue:
                    return doubleValue.Value;
                case DomainValues.ScalarValue<float> floatValue:
                    return floatValue.Value;
                case DomainValues.StringValue stringValue:
                    return stringValue.Value;
                case DomainValues.BoolValue boolValue:
                    return boolValue.Value;
                case DomainValues.EnumValue enumValue:
                    return enumValue.Value;

                default:
                    throw new ArgumentException($"Unknown primitive value type {value}");
            }
        }
    }
}
