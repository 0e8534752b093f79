/*
 * Holds one numeric parameter whose stored value is a raw internal number and presents it as a
 * physical value. Reads go from raw, through the CompuMethod internal-to-physical formula, then
 * through AutoConverter into the current unit. Writes run the reverse path through
 * AutoConverter.Restore and the physical-to-internal formula, and the limits stay raw so
 * validation compares raw numbers. Validation casts the raw value to the declared primitive type
 * and checks the optional min/max, or hands off to a parameter context. CompuMethod and the unit
 * must be set before any value is read or written, and the same fields drive XML import and
 * export.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.ValueRecord.XmlDefinition;
using GlbData1_3 = Torronix.ApciPlus.Tea2Plus.ValueRecord.XmlDefinition.GlbData1_3;
using Value1_0 = Torronix.ApciPlus.Tea2Plus.ValueRecord.XmlDefinition.Value;
using Torronix.ApciPlus.Utilities;
using Newtonsoft.Json;

namespace Torronix.ApciPlus.Tea2Plus.ValueRecord
{
    /// <summary>
    /// Member serialization is opt-out, so Json.NET serializes members unless they are excluded;
    /// the unit-converted Value and DefaultValue are excluded with JsonIgnore.
    /// </summary>
    [Serializable, JsonObject(MemberSerialization.OptOut)]
    internal sealed class Tea2PlusScalarRecord : Tea2PlusPrimitiveRecord,
        IScalarRecord, INativeUnitScalarRecord
    {
        /// <summary>
        /// Lower limit in raw internal units, not physical; when null, ValidateMinMax skips the
        /// lower check.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        private PrimitiveValue minValueInternal;
        /// <summary>
        /// Upper limit in raw internal units; when null, ValidateMinMax skips the upper check.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        private PrimitiveValue maxValueInternal;
        /// <summary>
        /// Decimal count for the default unit; NumberOfDecimals returns an AutoConverter-adjusted
        /// count instead.
        /// </summary>
        private int numberOfDecimals;
        /// <summary>
        /// Default (definition) unit used by every conversion and export; must be non-null before
        /// BuildParameterDefinition.
        /// </summary>
        private Unit unit;

        /// <summary>
        /// Default constructor
        /// </summary>
        public Tea2PlusScalarRecord() { }

        /// <summary>
        /// Constructor used for child elements
        /// </summary>
        /// <param name="parent"></param>
        public Tea2PlusScalarRecord(Tea2PlusValueRecord parent) : base(parent) { }

        public override PrimitiveRecordType PrimitiveRecordType
        {
            get
            {
                return PrimitiveRecordType.Scalar;
            }
        }

        public override bool IsScalar
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Pair of formulas linking raw and physical values; every value getter and setter
        /// dereferences it, so it must be assigned before values are used.
        /// </summary>
        public ICompuMethod CompuMethod
        {
            get;
            set;
        }

        /// <summary>
        /// The getter returns the unit chosen by AutoConverter for the stored unit and decimals,
        /// which can differ from DefaultUnit. The setter stores the value with an "as Unit" cast,
        /// so an IUnit of another class is stored as null.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public IUnit Unit
        {
            get
            {
                return AutoConvertUnitInfo().Unit;
            }

            internal set
            {
                unit = value as Unit;
            }
        }

        internal Unit DefaultUnit
        {
            get { return unit; }
        }

        /// <summary>
        /// Set min value in internal float numbers
        /// </summary>
        internal void SetInternalMinValue(PrimitiveValue value)
        {
            minValueInternal = value;
        }

        /// <summary>
        /// Returns the raw lower limit as stored, with no formula or unit conversion; the
        /// definition export writes this form.
        /// </summary>
        public PrimitiveValue getInternalMinValue()
        {
            return minValueInternal;
        }

        /// <summary>
        /// Converts the raw lower limit to physical and then to the current unit. For example, if
        /// the formula multiplies by 0.1, a raw limit of 100 becomes 10 in the default unit before
        /// AutoConverter is applied.
        /// </summary>
        public PrimitiveValue MinValue
        {
            get
            {
                return GetValueInCurrentUnit(minValueInternal);
            }
        }

        /// <summary>
        /// Set max value in internal float numbers
        /// </summary>
        internal void SetInternalMaxValue(PrimitiveValue value)
        {
            maxValueInternal = value;
        }

        public PrimitiveValue getInternalMaxValue()
        {
            return maxValueInternal;
        }

        public PrimitiveValue MaxValue
        {
            get
            {
                return GetValueInCurrentUnit(maxValueInternal);
            }
        }

        /// <summary>
        /// When the parameter's value is a scalar record, the context decides the effective maximum
        /// for this parameter, which may differ from the static limit. Otherwise the record's own
        /// unit-converted MaxValue is returned.
        /// </summary>
        public PrimitiveValue CurrentMaxValue(IParameterContext context)
        {
            return Parameter.Value is IScalarRecord ? (context as ParameterContext).GetMaxValue(Parameter) : MaxValue;
        }

        /// <summary>
        /// Mirrors CurrentMaxValue: the context supplies the minimum for scalar parameters, and
        /// MinValue is the fallback otherwise.
        /// </summary>
        public PrimitiveValue CurrentMinValue(IParameterContext context)
        {
            return Parameter.Value is IScalarRecord ? (context as ParameterContext).GetMinValue(Parameter) : MinValue;
        }

        /// <summary>
        /// Reads AutoConverter's decimal count for the current unit; the internal setter writes the
        /// default-unit count that DefaultNumberOfDecimals returns.
        /// </summary>
        public int NumberOfDecimals
        {
            get
            {
                return AutoConvertUnitInfo().NumberOfDecimals;

            }

            internal set { numberOfDecimals = value; }
        }

        public int DefaultNumberOfDecimals
        {
            get
            {
                return numberOfDecimals;
            }
        }

        /// <summary>
        /// Asks AutoConverter for the unit and decimals to present, based on the default unit and
        /// its decimal count; Unit and NumberOfDecimals both read through here.
        /// </summary>
        private UnitInfo AutoConvertUnitInfo()
        {
            return AutoConverter.GetUnitInfo(numberOfDecimals, unit);
        }

        /// <summary>
        /// The setter rejects the four non-numeric types before the base stores them, so
        /// IsValueValid and DataSize should only meet numeric types. Clone initializers also pass
        /// through this guard.
        /// </summary>
        public override PrimitiveDataType PrimitiveDataType
        {
            get
            {
                return base.PrimitiveDataType;
            }
            set
            {
                switch (value)
                {
                    case PrimitiveDataType.Boolean:
                        throw new ArgumentException("Scalar records can't be boolean or string.");
                    case PrimitiveDataType.String:
                        throw new ArgumentException("Scalar records can't be boolean or string.");
                    case PrimitiveDataType.UnicodeString:
                        throw new ArgumentException("Scalar records can't be boolean or string.");
                    case PrimitiveDataType.ByteArray:
                        throw new ArgumentException("Scalar records can't be boolean or string.");
                }

                base.PrimitiveDataType = value;
            }
        }

        /// <summary>
        /// Check whether the CurrentValue is valid or not, and return reason if not.
        /// </summary>
        /// <param name="validationResult"></param>
        /// <returns></returns>
        public bool IsCurrentValueValid(out ValidationResult validationResult)
        {
            return IsValueValid(base.Value, out validationResult);
        }

        /// <summary>
        /// Check whether the given physical value is valid or not, and return reason if not.
        /// </summary>
        /// <param name="validationResult"></param>
        /// <returns></returns>
        public override bool IsValid(PrimitiveValue value, out ValidationResult validationResult)
        {
            // A null value fails immediately with ValueIsNull, before any conversion is attempted.
            if (value == null)
            {
                validationResult = ValidationResult.ValueIsNull;
                return false;
            }
            // restore may introduce precision problems...
            var restorePhysToInt = AutoConverter.Restore(value, unit);
            var internalVal = CompuMethod.PhysicalToInternalFormula.Compute(restorePhysToInt);

            return IsValueValid(internalVal, out validationResult);
        }

        /// <summary>
        /// Works on raw values. It first casts to the declared primitive type, so a cast that
        /// throws OverflowException or FormatException is reported as ExceedsDataTypeLimit or
        /// InvalidFormat. Only after a successful cast are the min/max limits checked on the cast
        /// result. For example, a raw 300 on an Unsigned8Bit record never reaches the limit check
        /// if the byte cast throws.
        /// </summary>
        private bool IsValueValid(PrimitiveValue internalValue, out ValidationResult validationResult)
        {
            try
            {
                PrimitiveValue val = null;
                switch (PrimitiveDataType)
                {
                    case PrimitiveDataType.Boolean:
                    case PrimitiveDataType.UnicodeString:
                    case PrimitiveDataType.String:
                    case PrimitiveDataType.ByteArray:
                        // These types are refused by the PrimitiveDataType setter, so reaching
                        // them means the record is in an invalid state rather than that a value is
                        // bad.
                        throw new InvalidOperationException("Invalid state");
                    case PrimitiveDataType.Unsigned8Bit:
                        val = (byte)internalValue;
                        break;
                    case PrimitiveDataType.Unsigned16Bit:
                        val = (ushort)internalValue;
                        break;
                    case PrimitiveDataType.Unsigned32Bit:
                        val = (uint)internalValue;
                        break;
                    case PrimitiveDataType.Unsigned64Bit:
                        val = (ulong)internalValue;
                        break;
                    case PrimitiveDataType.Signed8Bit:
                        val = (sbyte)internalValue;
                        break;
                    case PrimitiveDataType.Signed16Bit:
                        val = (short)internalValue;
                        break;
                    case PrimitiveDataType.Signed32Bit:
                        val = (int)internalValue;
                        break;
                    case PrimitiveDataType.Signed64Bit:
                        val = (long)internalValue;
                        break;
                    case PrimitiveDataType.IEEEFloat32Bit:
                        val = (float)internalValue;
                        break;
                    case PrimitiveDataType.IEEEFloat64Bit:
                        val = (double)internalValue;
                        break;
                    default:
                        throw new InvalidOperationException("Invalid state");
                }

                validationResult = ValidateMinMax(val);
            }
            catch (OverflowException)
            {
                validationResult = ValidationResult.ExceedsDataTypeLimit;
                return false;
            }
            catch (FormatException)
            {
                validationResult = ValidationResult.InvalidFormat;
                return false;
            }

            // A successful cast with a limit failure still returns false; validationResult then
            // carries LessThanMin or GreaterThanMax.
            return validationResult == ValidationResult.Ok;
        }

        /// <summary>
        /// When a context is given and the parameter is not complex, the context validates the
        /// value by parameter code and the record's own limits are not consulted. Without a
        /// context, or for complex parameters, the local IsValid path is used.
        /// </summary>
        public override bool IsValid(PrimitiveValue newValue, IParameterContext context, out ValidationResult validationResult)
        {
            if(context != null && !Parameter.IsComplex)
            {
                return context.IsValid(Parameter.Id.Code, newValue, out validationResult);
            }

            return IsValid(newValue, out validationResult);
        }

        /// <summary>
        /// The lower limit is checked first, so a value that fails both checks reports LessThanMin.
        /// The tests are written as a negated &gt;= and a negated &lt;=, so any value whose
        /// comparison is not true is rejected, not only values that compare as smaller or larger.
        /// </summary>
        private ValidationResult ValidateMinMax(PrimitiveValue value)
        {
            if (minValueInternal != null && !(value >= minValueInternal))
            {
                return ValidationResult.LessThanMin;
            }

            if (maxValueInternal != null && !(value <= maxValueInternal))
            {
                return ValidationResult.GreaterThanMax;
            }

            return ValidationResult.Ok;
        }

        /// <summary>
        /// Raw to physical in the default unit through the formula, then AutoConverter.Convert into
        /// the displayed unit.
        /// </summary>
        private PrimitiveValue GetValueInCurrentUnit(PrimitiveValue internalValue)
        {
            return AutoConverter.Convert(GetPhysicalValue(internalValue), unit);
        }

        /// <summary>
        /// Exact reverse of GetValueInCurrentUnit: Restore to the default unit first, then the
        /// physical-to-internal formula.
        /// </summary>
        private PrimitiveValue GetInternalValueFromCurrentUnit(PrimitiveValue value)
        {
            var valueInDefaultUnit = AutoConverter.Restore(value, unit);
            return GetInternalValue(valueInDefaultUnit);
        }

        private PrimitiveValue GetInternalValue(PrimitiveValue valueInDefaultUnit)
        {
            return CompuMethod.PhysicalToInternalFormula.Compute(valueInDefaultUnit);
        }

        /// <summary>
        /// Exchanges values in the current (auto-converted) unit, while the base stores the raw
        /// number. For example, if raw 250 maps through a 0.1 factor to 25.0 in the default unit,
        /// AutoConverter.Convert then expresses 25.0 in the displayed unit.
        /// </summary>
        [JsonIgnore]
        public override PrimitiveValue Value
        {
            get
            {
                return GetValueInCurrentUnit(base.Value);
            }
            set
            {
                // Null is rejected here because the conversion chain would otherwise receive it.
                if (value == null)
                {
                    throw new ArgumentNullException("value", "Value cannot be null!");
                }

                base.Value = GetInternalValueFromCurrentUnit(value);
            }
        }

        /// <summary>
        /// Like Value, but in the default unit with no AutoConverter step; XML import and export go
        /// through this property, so files hold default-unit physical values.
        /// </summary>
        [JsonIgnore]
        public PrimitiveValue DefaultValue
        {
            get
            {
                return GetPhysicalValue(base.Value);
            }
            internal set
            {
                base.Value = GetInternalValue(value);
            }
        }

        private PrimitiveValue GetPhysicalValue(PrimitiveValue internalValue)
        {
            return CompuMethod.InternalToPhysicalFormula.Compute(internalValue);
        }

        /// <summary>
        /// Definition building requires both CompuMethod and unit, which the conversions and
        /// exports dereference; it checks them before the base build runs.
        /// </summary>
        public override void BuildParameterDefinition()
        {
            if (CompuMethod == null)
            {
                throw new InvalidOperationException("CompuMethod not set for scalar!");
            }
            else if (unit == null)
            {
                throw new InvalidOperationException("Unit not set for scalar!");
            }

            base.BuildParameterDefinition();
        }

        /// <summary>
        /// Compares only the definition, never the current value: data type, default decimals,
        /// unit, CompuMethod and the raw limits. A non-primitive or non-scalar record is never
        /// equal.
        /// </summary>
        public override bool DefinitionEquals(IValueRecord other)
        {
            if (!other.IsPrimitive)
            {
                return false;
            }

            IPrimitiveRecord primitiveOther = (IPrimitiveRecord)other;

            if (!primitiveOther.IsScalar)
            {
                return false;
            }

            Tea2PlusScalarRecord scalarOther = (Tea2PlusScalarRecord)primitiveOther;

            if (PrimitiveDataType != scalarOther.PrimitiveDataType)
            {
                return false;
            }

            if (numberOfDecimals != scalarOther.numberOfDecimals)
            {
                return false;
            }

            if (!EqualsWithNull(unit, scalarOther.unit))
            {
                return false;
            }

            if (!EqualsWithNull(CompuMethod, scalarOther.CompuMethod))
            {
                return false;
            }

            if (!EqualsWithNull(minValueInternal, scalarOther.minValueInternal))
            {
                return false;
            }

            if (!EqualsWithNull(maxValueInternal, scalarOther.maxValueInternal))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// XORs the data type, unit, CompuMethod and raw limits, with a null field contributing 0;
        /// numberOfDecimals is not part of the hash.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)PrimitiveDataType ^
                   (unit == null ? 0 : unit.GetHashCode()) ^
                   (CompuMethod == null ? 0 : CompuMethod.GetHashCode()) ^
                   (minValueInternal == null ? 0 : minValueInternal.GetHashCode()) ^
                   (maxValueInternal == null ? 0 : maxValueInternal.GetHashCode());
        }

        /// <summary>
        /// Produces an independent copy. The definition fields are shared references, while the
        /// storage is copied through CloneStorage relative to rootRecord. clonedRecord is reset and
        /// parameter is not copied, so the clone can be attached to a new parameter through the
        /// write-once setter.
        /// </summary>
        internal override Tea2PlusValueRecord Clone(Tea2PlusValueRecord rootRecord)
        {
            Tea2PlusScalarRecord scalarClone = new Tea2PlusScalarRecord
            {
                built = built,
                PrimitiveDataType = PrimitiveDataType,
                unit = unit,
                CompuMethod = CompuMethod,
                minValueInternal = minValueInternal,
                maxValueInternal = maxValueInternal,
                numberOfDecimals = numberOfDecimals,
                clonedRecord = null, // No indirectly cloned element at top level
            };

            scalarClone.CloneStorage(this, rootRecord);

            return scalarClone;
        }

        /// <summary>
        /// Produces a view that shares this record's storage object, so a value written through
        /// either record lands in the same storage. clonedRecord points to the first record in a
        /// chain of such clones, because an existing link is kept and otherwise this record is
        /// used. The parameter is carried over as well.
        /// </summary>
        internal override object CloneWithSameStorage()
        {
            var scalarClone = new Tea2PlusScalarRecord
            {
                storage = this.storage,
                built = built,
                PrimitiveDataType = PrimitiveDataType,
                unit = unit,
                CompuMethod = CompuMethod,
                minValueInternal = minValueInternal,
                maxValueInternal = maxValueInternal,
                numberOfDecimals = numberOfDecimals,
                clonedRecord = clonedRecord ?? this,
                parameter = this.parameter
            };

            return scalarClone;
        }

        /// <summary>
        /// Byte width of the raw value for each numeric type; Boolean and any unlisted type report
        /// 0.
        /// </summary>
        public override int DataSize
        {
            get
            {
                switch (PrimitiveDataType)
                {
                    case PrimitiveDataType.Boolean: return 0;
                    case PrimitiveDataType.Unsigned8Bit: return 1;
                    case PrimitiveDataType.Unsigned16Bit: return 2;
                    case PrimitiveDataType.Unsigned32Bit: return 4;
                    case PrimitiveDataType.Unsigned64Bit: return 8;
                    case PrimitiveDataType.Signed8Bit: return 1;
                    case PrimitiveDataType.Signed16Bit: return 2;
                    case PrimitiveDataType.Signed32Bit: return 4;
                    case PrimitiveDataType.Signed64Bit: return 8;
                    case PrimitiveDataType.IEEEFloat32Bit: return 4;
                    case PrimitiveDataType.IEEEFloat64Bit: return 8;
                    default: return 0;
                }
            }
        }

        public override Tea2PlusParameter Parameter
        {
            get
            {
                return parameter;
            }
            // Write-once: assignment takes effect only while no parameter is attached, and later
            // assignments are silently ignored.
            set
            {
                if (Parameter == null)
                {
                    parameter = value;
                }
            }
        }

        /// <summary>
        /// Writes the definition with the raw min/max as text, and a limit that is null is left
        /// out. The unit and each formula appear only as global-data ids, with each
        /// formula's constants listed as name/value pairs. The full unit and formula objects come
        /// from ExportGlobalObjectsFromRecord.
        /// </summary>
        public override XElement ExportDefinitionItem(XmlVersion dataDefinitionVersion)
        {
            NamespaceAppender namespaceAppender = new NamespaceAppender(dataDefinitionVersion.Namespace);
            XElement internalToPhys = new XElement(namespaceAppender.Get("InternalToPhys"),
                new XAttribute(ValueRecord.XmlDefinition.DataDef1_2.Attr.globalDataRef, CompuMethod.InternalToPhysicalFormula.Id));

            foreach (var kvp in CompuMethod.InternalToPhysicalFormula.FormulaConstants)
            {
                internalToPhys.Add(new XElement(namespaceAppender.Get("Constant"), 
                                        new XAttribute(ValueRecord.XmlDefinition.DataDef1_2.Attr.constantName, kvp.Key), 
                                        new XAttribute(ValueRecord.XmlDefinition.DataDef1_2.Attr.value, kvp.Value)));
            }

            XElement physToInternal = new XElement(namespaceAppender.Get("PhysToInternal"),
                new XAttribute(ValueRecord.XmlDefinition.DataDef1_2.Attr.globalDataRef, CompuMethod.PhysicalToInternalFormula.Id));

            foreach (var kvp in CompuMethod.PhysicalToInternalFormula.FormulaConstants)
            {
                physToInternal.Add(new XElement(namespaceAppender.Get("Constant"),
                                        new XAttribute(ValueRecord.XmlDefinition.DataDef1_2.Attr.constantName, kvp.Key),
                                        new XAttribute(ValueRecord.XmlDefinition.DataDef1_2.Attr.value, kvp.Value)));
            }

            return new XElement(namespaceAppender.Get("Scalar"),
                        new XAttribute(ValueRecord.XmlDefinition.DataDef1_2.Attr.datatype, PrimitiveDataTypeToXmlString(PrimitiveDataType)),
                        getInternalMinValue() == null ? null : new XAttribute(ValueRecord.XmlDefinition.DataDef1_2.Attr.minValue, getInternalMinValue() .ToString()),
                        getInternalMaxValue() == null ? null : new XAttribute(ValueRecord.XmlDefinition.DataDef1_2.Attr.maxValue, getInternalMaxValue().ToString()),
                        new XAttribute(ValueRecord.XmlDefinition.DataDef1_2.Attr.numberOfDecimals, numberOfDecimals.ToString()),
                        new XElement(namespaceAppender.Get("Unit"), 
                            new XAttribute(ValueRecord.XmlDefinition.DataDef1_2.Attr.globalDataRef, unit.Id)),
                        new XElement(namespaceAppender.Get("CompuMethod"),
                            internalToPhys, physToInternal));
        }

        /// <summary>
        /// Emits the global objects that ExportDefinitionItem refers to by id, in this order: the
        /// unit, its physical dimension, then the internal-to-physical formula and the
        /// physical-to-internal formula.
        /// </summary>
        public override IEnumerable<XElement> ExportGlobalObjectsFromRecord()
        {
            List<XElement> globalDataElems = new List<XElement> { GetUnitXml(), GetQuantityXml()};
            globalDataElems.AddRange(GetFormulasXml());

            return globalDataElems;
        }

        #region GlobalData exporting
        private IEnumerable<XElement> GetFormulasXml()
        {
            return new List<XElement>()
            {
                GetFormula(CompuMethod.InternalToPhysicalFormula),
                GetFormula(CompuMethod.PhysicalToInternalFormula)
            };
        }

        /// <summary>
        /// Each formula is written with its id, a fixed version of "1.0", its expression text and
        /// its category.
        /// </summary>
        private XElement GetFormula(ICompuMethodFormula formula)
        {
            return new XElement(GlbData1_3.Elem.Formula,
                      new XAttribute(GlbData1_3.Attr.id, formula.Id),
                      new XAttribute(GlbData1_3.Attr.version, "1.0"),
                      new XElement(GlbData1_3.Elem.Formula, formula.Expression),
                      new XElement(GlbData1_3.Elem.Category, formula.Category));
        }

        /// <summary>
        /// Exports the unit's physical dimension; the caption reference is read through a cast to
        /// ITextPropertyValue, so the dimension object must implement that interface.
        /// </summary>
        private XElement GetQuantityXml()
        {
            return new XElement(GlbData1_3.Elem.PhysicalDimension,
                new XAttribute(GlbData1_3.Attr.id, unit.PhysicalDimension.Id),
                new XAttribute(GlbData1_3.Attr.version, "1.0"),
                new XElement(GlbData1_3.Elem.Name,
                                new XElement(GlbData1_3.Elem.CaptionRef, ((ITextPropertyValue)unit.PhysicalDimension).CaptionRef),
                                new XElement(GlbData1_3.Elem.Caption, unit.PhysicalDimension.Caption)));
        }

        /// <summary>
        /// Serializes the unit's SI conversion data (offset, factor, inversion flag), a reference
        /// to its dimension, an empty UnitGroup and its delta decimal count.
        /// </summary>
        private XElement GetUnitXml()
        {
            return new XElement(GlbData1_3.Elem.Unit,
                                new XAttribute(GlbData1_3.Attr.id, unit.Id),
                                new XAttribute(GlbData1_3.Attr.version, "1.0"),
                                new XElement(GlbData1_3.Elem.Name,
                                            new XElement(GlbData1_3.Elem.CaptionRef, unit.caption.CaptionRef),
                                            new XElement(GlbData1_3.Elem.Caption, unit.Caption)),
                                new XElement(GlbData1_3.Elem.OffsetSIToUnit, unit.OffsetSIToUnit),
                                new XElement(GlbData1_3.Elem.FactorSIToUnit, unit.FactorSIToUnit),
                                new XElement(GlbData1_3.Elem.PhysicalDimension,
                                            new XAttribute(GlbData1_3.Attr.globalDataRef, unit.PhysicalDimension.Id)),
                                new XElement(GlbData1_3.Elem.InvertCalculationSIToUnit, unit.InvertCalculationSIToUnit),
                                new XElement(GlbData1_3.Elem.UnitGroup),
                                new XElement(GlbData1_3.Elem.DeltaNumberOfDecimal, unit.DeltaNumberOfDecimals));
        }
        #endregion

        /// <summary>
        /// Maps numeric types to the type names used in the definition XML; any other type,
        /// including the non-numeric ones, throws ArgumentOutOfRangeException.
        /// </summary>
        private string PrimitiveDataTypeToXmlString(PrimitiveDataType primitiveDataType)
        {
            switch (primitiveDataType)
            {
                case PrimitiveDataType.Unsigned8Bit:
                    return "uint8";

                case PrimitiveDataType.Unsigned16Bit:
                    return "uint16";

                case PrimitiveDataType.Unsigned32Bit:
                    return "uint32";

                case PrimitiveDataType.Unsigned64Bit:
                    return "uint64";

                case PrimitiveDataType.Signed8Bit:
                    return "int8";

                case PrimitiveDataType.Signed16Bit:
                    return "int16";
                    
                case PrimitiveDataType.Signed32Bit:
                    return "int32";

                case PrimitiveDataType.Signed64Bit:
                    return "int64";

                case PrimitiveDataType.IEEEFloat32Bit:
                    return "float32";

                case PrimitiveDataType.IEEEFloat64Bit:
                    return "float64";

                default:
                    throw new ArgumentOutOfRangeException("primitiveDataType");
            }
        }

        /// <summary>
        /// Accepts two element forms. For the current value element, the text is read as double
        /// unless the CompuMethod is an identical mapping, in which case it is read as the declared
        /// integer or float type. For example, "7" on an Unsigned8Bit record goes through uint and
        /// then byte. For the older parameter-value element, a child Value element is required and
        /// read as double. Every path sets DefaultValue, so the text is taken as a physical value
        /// in the default unit.
        /// </summary>
        public override void ImportValueItem(XElement Item)
        {
            if (Item.Name.Equals(Value1_0.Elem.Scalar))
            {
                if (!(CompuMethod is IdenticalCompuMethod))
                {
                    // With a converting CompuMethod the physical value may be fractional even for
                    // integer raw types, so it is read as double before the formula runs.
                    DefaultValue = (double)Item;
                }
                else
                {
                    // The 8- and 16-bit types are read through uint or int and then narrowed.
                    switch (PrimitiveDataType)
                    {
                        case PrimitiveDataType.Unsigned8Bit:
                            DefaultValue = (byte)(uint)Item;
                            break;
                        case PrimitiveDataType.Unsigned16Bit:
                            DefaultValue = (ushort)(uint)Item;
                            break;
                        case PrimitiveDataType.Unsigned32Bit:
                            DefaultValue = (uint)Item;
                            break;
                        case PrimitiveDataType.Unsigned64Bit:
                            DefaultValue = (ulong)Item;
                            break;
                        case PrimitiveDataType.Signed8Bit:
                            DefaultValue = (sbyte)(int)Item;
                            break;
                        case PrimitiveDataType.Signed16Bit:
                            DefaultValue = (short)(int)Item;
                            break;
                        case PrimitiveDataType.Signed32Bit:
                            DefaultValue = (int)Item;
                            break;
                        case PrimitiveDataType.Signed64Bit:
                            DefaultValue = (long)Item;
                            break;
                        case PrimitiveDataType.IEEEFloat32Bit:
                            DefaultValue = (float)Item;
                            break;
                        case PrimitiveDataType.IEEEFloat64Bit:
                            DefaultValue = (double)Item;
                            break;
                        default:
                            throw new NotSupportedException(string.Format("The ScalarRecord has an unsupported PrimitiveDataType ({0})", PrimitiveDataType));
                    }
                }
            }
            else if (Item.Name.Equals(Torronix.ApciPlus.Tea2.ValueRecord.XmlDefinition.ParameterValue1_0.Elem.Scalar))
            {
                XElement value;
                // The assignment inside the condition both fetches the child and tests it for
                // null; a missing Value child throws.
                if ((value = Item.Element(Torronix.ApciPlus.Tea2.ValueRecord.XmlDefinition.ParameterValue1_0.Elem.Value)) == null)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Xml is not valid. Expected element Value. Found: {0}",
                                                                      Item.Name.LocalName));
                }

                DefaultValue = (double)value;
            }
            else
            {
                // Any other element name is rejected instead of being ignored.
                throw new InvalidOperationException(string.Format("Trying to set Scalar from {0}", Item.Name.LocalName));
            }
        }

        /// <summary>
        /// Writes DefaultValue, the default-unit physical value, as invariant-culture text, so the
        /// decimal separator is always a period. It is tagged with the unit id and caption, and
        /// useDefaultCaptions is handed to the caption's ToString.
        /// </summary>
        public override XElement ExportValueItem(bool useDefaultCaptions)
        {
            return new XElement(Value1_0.Elem.Scalar,
                                            new XAttribute(Value1_0.Attr.unitGlobalDataRef, unit.Id),
                                            new XAttribute(Value1_0.Attr.unit, unit.caption.ToString(useDefaultCaptions)),
                                            DefaultValue.ToString(CultureInfo.InvariantCulture)); 
        }

        public override XElement ExportValueItem()
        {
            return ExportValueItem(false);
        }

    }
}
