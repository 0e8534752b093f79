/*
 * Wraps one engine-unit parameter for display and editing, keeping its text form at construction
 * and a separately editable current value. The constructor converts the parameter's value to text
 * with ValueToString, copies that text into CurrentValue, and picks a display name and unit from
 * the parameter code. Bound views read FormattedValue, which shows only the starting text until
 * ValueChanged is set, then shows both the old and the new text. GetChangedParameter later builds
 * a new Parameter from the stored original and, only when ValueChanged is true, parses
 * CurrentValue back into a value of the original's type through SetValue.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Parameters.Values;

namespace BeldaRen.View.BS6.TestRoutins.DPfValueReset_OBDII
{
    using Parameter = Torronix.Apis.Domain.Parameters.Parameter;
    public class DPFModel : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Kept unchanged so GetChangedParameter can copy its code, group, metadata and access
        /// mode, and so GetOriginalParameter can hand back the same reference.
        /// </summary>
        private readonly Parameter originalParameter;
        /// <summary>
        /// Text of the value at construction; FormattedValue always shows it, so the starting
        /// reading stays visible after edits.
        /// </summary>
        private readonly string originalValue;
        private string currentValue;
        private string nodeId;
        private bool valueChanged;
        private string parameterName;
        private string parameterValue;
        private string unit;
        private string code;

        #endregion Fields

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName]string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion Events

        #region Constructors

        /// <summary>
        /// Steps run in order inside the try, so if any step throws, the later assignments are
        /// skipped and the object is still created. For example, a failure in ValueToString leaves
        /// CurrentValue, ParameterName, Unit, Code and NodeId unset.
        /// </summary>
        public DPFModel(Parameter originalParameter)
        {
            try

            { 
            this.originalParameter = originalParameter;
            this.originalValue = ValueToString(originalParameter.Value);
            // Assigned through the property rather than the field, so CurrentValue and
            // FormattedValue change notifications are raised here too.
            this.CurrentValue = originalValue;

                // A code matching none of the three checks leaves ParameterName and Unit null.
                // Code and NodeId are still assigned below.
                if (originalParameter.ParameterCode == "P1HTL")
                {
                    ParameterName = "1. DPF Ash Level";
                    Unit = "%";
                }
                if (originalParameter.ParameterCode == "P1HTM")
                {
                    ParameterName = "2. DPF soot Level";
                    Unit = "%";
                }
                if (originalParameter.ParameterCode == "P1IOD")
                {
                    ParameterName = "2. DPF soot Level";
                    Unit = "%";
                }

                Code = originalParameter.ParameterCode;
                // Only the first source node is read.
                NodeId = originalParameter.SourceNodes[0].Id;
            }
            catch (Exception ex)
            {

              }
           
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// The new Parameter starts with the original's Value, so when ValueChanged is false the
        /// copy carries the unchanged reading. Otherwise SetValue replaces that value with one
        /// parsed from CurrentValue, which can throw FormatException or OverflowException on text
        /// the target type cannot hold.
        /// </summary>
        public Parameter GetChangedParameter()
        {
            var changedParameter = new Parameter(originalParameter.ParameterCode, originalParameter.ParameterGroup, originalParameter.MetaData, originalParameter.Value, originalParameter.AccessMode);
            SetValue(changedParameter, CurrentValue);
            return changedParameter;
        }

        public Parameter GetOriginalParameter()
        {
            return originalParameter;
        }

        public Torronix.Apis.Domain.Parameters.MetaData.IMetaData MetaData
        {
            get { return originalParameter.MetaData; }
        }

        /// <summary>
        /// Setting this does not set ValueChanged. FormattedValue only shows the new text once
        /// ValueChanged is true.
        /// </summary>
        public string CurrentValue
        {
            get
            {
                return currentValue;
            }

            set
            {
                currentValue = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(FormattedValue));
            }
        }

        public string NodeId
        {
            get
            {
                return nodeId;
            }

            set
            {
                nodeId = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// GetChangedParameter and FormattedValue read this flag and do not compare CurrentValue
        /// with the starting text. It must be true for an edit to reach the returned parameter.
        /// </summary>
        public bool ValueChanged
        {
            get
            {
                return valueChanged;
            }

            set
            {
                valueChanged = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(FormattedValue));
            }
        }

        public string ParameterName
        {
            get
            {
                return parameterName;
            }

            set
            {
                parameterName = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(ParameterName));
            }
        }

        public string ParameterValue
        {
            get
            {
                return parameterValue;
            }

            set
            {
                parameterValue = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(ParameterValue));
            }
        }

        public string Unit
        {
            get
            {
                return unit;
            }

            set
            {
                unit = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Unit));
            }
        }

        public string Code
        {
            get
            {
                return code;
            }

            set
            {
                code = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Code));
            }
        }

        /// <summary>
        /// Example: with starting text "40", CurrentValue "0" and ValueChanged true, this returns
        /// "40 =&gt; 0". With ValueChanged false, it returns "40".
        /// </summary>
        public string FormattedValue
        {
            get
            {
                if (!ValueChanged)
                {
                    return originalValue;
                }

                return $"{originalValue} => {CurrentValue}";
            }
        }


        /// <summary>
        /// For example, this gives "P1HTL: 40" before an edit.
        /// </summary>
        public override string ToString()
        {
            return $"{Code}: {FormattedValue}";
        }

        /// <summary>
        /// Chooses the branch by the runtime type of the value. Double and float use the invariant
        /// culture, so 12.5 becomes "12.5" whatever the device locale. A bitfield becomes one line
        /// per entry in the form "key =&gt; value", joined with newlines. Any other value type
        /// throws ArgumentException.
        /// </summary>
        internal static string ValueToString(IValue value)
        {
            switch (value)
            {
                case ScalarValue<sbyte> sbyteValue:
                    return sbyteValue.Value.ToString();
                case ScalarValue<byte> byteValue:
                    return byteValue.Value.ToString();
                case ScalarValue<ushort> ushortValue:
                    return ushortValue.Value.ToString();
                case ScalarValue<ulong> ulongValue:
                    return ulongValue.Value.ToString();
                case ScalarValue<long> longValue:
                    return longValue.Value.ToString();
                case ScalarValue<short> shortValue:
                    return shortValue.Value.ToString();
                case ScalarValue<uint> uintValue:
                    return uintValue.Value.ToString();
                case ScalarValue<int> intValue:
                    return intValue.Value.ToString();
                case ScalarValue<double> doubleValue:
                    return doubleValue.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                case ScalarValue<float> floatValue:
                    return floatValue.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                case StringValue stringValue:
                    return stringValue.Value;
                case BoolValue boolValue:
                    return boolValue.Value.ToString();
                case EnumValue enumValue:
                    return enumValue.Value.ToString();
                case BitfieldValue field:
                    return string.Join("\n", field.Value.Select(pair => $"{pair.Key} => {pair.Value.Value}"));
                default:
                    throw new ArgumentException($"Unsupported primitive value type: {value.GetType()}");
            }
        }

        /// <summary>
        /// Does nothing while ValueChanged is false, so the parameter keeps the value it was built
        /// with.
        /// </summary>
        private void SetValue(Parameter changedParameter, string value)
        {
            if (!ValueChanged)
            {
                return;
            }

            // The branch follows the runtime type of the copy's current value, which is the
            // original's, so the text is parsed back into the same kind of value it was read from.
            switch (changedParameter.Value)
            {
                case ScalarValue<sbyte> sbyteValue:
                    // Each scalar branch carries over Unit and UnitGlobalDataRef from the old
                    // value and replaces only the number. Text such as "300" for a byte throws
                    // OverflowException.
                    changedParameter.Value = new ScalarValue<sbyte>(sbyte.Parse(value), sbyteValue.Unit, sbyteValue.UnitGlobalDataRef);
                    break;
                case ScalarValue<byte> byteValue:
                    changedParameter.Value = new ScalarValue<byte>(byte.Parse(value), byteValue.Unit, byteValue.UnitGlobalDataRef);
                    break;
                case ScalarValue<ushort> ushortValue:
                    changedParameter.Value = new ScalarValue<ushort>(ushort.Parse(value), ushortValue.Unit, ushortValue.UnitGlobalDataRef);
                    break;
                case ScalarValue<ulong> ulongValue:
                    changedParameter.Value = new ScalarValue<ulong>(ulong.Parse(value), ulongValue.Unit, ulongValue.UnitGlobalDataRef);
                    break;
                case ScalarValue<long> longValue:
                    changedParameter.Value = new ScalarValue<long>(long.Parse(value), longValue.Unit, longValue.UnitGlobalDataRef);
                    break;
                case ScalarValue<short> shortValue:
                    changedParameter.Value = new ScalarValue<short>(short.Parse(value), shortValue.Unit, shortValue.UnitGlobalDataRef);
                    break;
                case ScalarValue<uint> uintValue:
                    changedParameter.Value = new ScalarValue<uint>(uint.Parse(value), uintValue.Unit, uintValue.UnitGlobalDataRef);
                    break;
                case ScalarValue<int> intValue:
                    changedParameter.Value = new ScalarValue<int>(int.Parse(value), intValue.Unit, intValue.UnitGlobalDataRef);
                    break;
                case ScalarValue<double> doubleValue:
                    changedParameter.Value = new ScalarValue<double>(double.Parse(value, System.Globalization.CultureInfo.InvariantCulture), doubleValue.Unit, doubleValue.UnitGlobalDataRef);
                    break;
                case ScalarValue<float> floatValue:
                    // This branch builds a ScalarValue<float> from the text.
                    changedParameter.Value = new ScalarValue<float>(float.Parse(value, System.Globalization.CultureInfo.InvariantCulture), floatValue.Unit, floatValue.UnitGlobalDataRef);
                    break;
                case StringValue stringValue:
                    changedParameter.Value = new StringValue(value);
                    break;
                case BoolValue boolValue:
                    changedParameter.Value = new BoolValue(bool.Parse(value));
                    break;
                case EnumValue enumValue:
                    // An enum is parsed as its long number, not as a name.
                    changedParameter.Value = new EnumValue(long.Parse(value));
                    break;
                // Bitfields can be displayed by ValueToString but fall through to the default
                // branch here and throw.
                case BitfieldValue field:
                default:
                    throw new ArgumentException($"Unsupported primitive value type: {changedParameter.Value?.GetType()}");
            }
        }

        #endregion Methods
    }
}
