/*
 * Wraps one control-unit parameter for binding: the constructor renders its value to text once,
 * keeps that text as the original, and looks the parameter code up in three optional lists to fill
 * Description. The UI edits CurrentValue and sets ValueChanged, and FormattedValue and ToString
 * combine the original and edited text. GetChangedParameter copies the original parameter and,
 * only when ValueChanged is true, parses CurrentValue back into a value of the same kind.
 * ValueToString and SetValue are the two directions of that text conversion, so kinds handled only
 * by ValueToString, such as bitfields and structs, are shown but cannot be written back.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Globalization;
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using System.Data;

using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Parameters.MetaData;
using BeldaRen.Model.WriteParameter;


namespace BeldaRen.ViewModels
{
    public class ParameterItem: INotifyPropertyChanged
    {
        /// <summary>
        /// Kept unchanged, so both GetOriginalParameter and every copy made by GetChangedParameter
        /// start from the value the item was built with.
        /// </summary>
        private readonly Parameter originalParameter;
        private static Parameter para;
        /// <summary>
        /// Text of the value at construction; it is never updated after an edit, and FormattedValue
        /// always shows it first.
        /// </summary>
        private readonly String originalValue;
        private string currentValue;
        private string code = string.Empty;
        private string nodeId;
        private string description = string.Empty;
        /// <summary>
        /// Nothing in this class compares CurrentValue with originalValue, so an edit only counts
        /// once a caller sets this flag.
        /// </summary>
        private bool valueChanged;
        /// <summary>
        /// Keeps its default when the constructor throws before copying the code, for example when
        /// the parameter passed in is null.
        /// </summary>
        public string ParameterCode = "NoPCode";

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Every step runs inside one try, so a failure partway leaves later members at their
        /// defaults. For example, an empty SourceNodes list leaves NodeId null while the
        /// Description lookups still run. The lists are searched in the order EMS, IECU, TGW, and a
        /// later match overwrites Description, so when the same code appears in EMS and TGW, the
        /// TGW name wins.
        /// </summary>
        public ParameterItem(Parameter originalParameter, System.Collections.Generic.List<EMS> EMSList, System.Collections.Generic.List<IECU> IECUList, System.Collections.Generic.List<TGW> TGW2List)
        {
            try
            {
                para = originalParameter;
                ParameterCode = originalParameter.ParameterCode;
                this.originalParameter = originalParameter;
                // Converted once here; CurrentValue starts equal to it, so before any edit
                // FormattedValue shows only this text.
                originalValue = ValueToString(originalParameter.Value);
                CurrentValue = originalValue;
                // Must be set before the lookups below, which compare each entry's ID with Code.
                Code = originalParameter.ParameterCode;

                // Only the first source node is used.
                NodeId = originalParameter.SourceNodes?.FirstOrDefault()?.Id;
                // A null or empty list is skipped, and a matching entry with an empty name gives
                // the description NONE.
                if (EMSList != null && EMSList.Count > 0)
                {
                    EMS ems = EMSList.FirstOrDefault(x => x.ID == Code);
                    if (ems != null)
                    {
                        // [Fix CCN Desc as NONE when empty] : START
                        if (String.IsNullOrEmpty(ems.Name))
                        {
                            Description = "NONE";
                        }
                        // [Fix CCN Desc as NONE when empty] : END
                        else
                        {
                            Description = ems.Name;
                        }
                    }

                }
                if (IECUList != null && IECUList.Count > 0)
                {
                    IECU iecu = IECUList.FirstOrDefault(x => x.ID == Code);
                    if (iecu != null)
                    {
                        // [Fix CCN Desc as NONE when empty] : START
                        if (String.IsNullOrEmpty(iecu.Name))
                        {
                            Description = "NONE";
                        }
                        // [Fix CCN Desc as NONE when empty] : END
                        else
                        {
                            Description = iecu.Name;
                        }
                    }
                }
                if (TGW2List != null && TGW2List.Count > 0)
                {
                    TGW tgw = TGW2List.FirstOrDefault(x => x.ID == Code);
                    if (tgw != null)
                    {
                        // [Fix CCN Desc as NONE when empty] : START
                        if (String.IsNullOrEmpty(tgw.Name))
                        {
                            Description = "NONE";
                        }
                        // [Fix CCN Desc as NONE when empty] : END
                        else
                        {
                            Description = tgw.Name;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Builds a new Parameter from the original's code, group, metadata, value and access mode,
        /// then lets SetValue replace only the value. If ValueChanged is false, the copy keeps the
        /// original value. If the text does not parse, it throws. For example, CurrentValue "abc" on
        /// an int parameter throws an error that names the parameter.
        /// </summary>
        public Parameter GetChangedParameter()
        {
            Parameter p = new Parameter(originalParameter.ParameterCode, originalParameter.ParameterGroup, originalParameter.MetaData, originalParameter.Value, originalParameter.AccessMode);
            SetValue(p, CurrentValue);
            return p;
        }

        public Parameter GetOriginalParameter()
        {
            return originalParameter;
        }

        public IMetaData MetaData
        {
            get { return originalParameter.MetaData; }
        }

        /// <summary>
        /// Also raises FormattedValue because that property reads CurrentValue; setting this does
        /// not set ValueChanged.
        /// </summary>
        public string CurrentValue
        {
            get { return currentValue; }
            set
            {
                currentValue = value;
                OnPropertyChanged("CurrentValue");
                OnPropertyChanged("FormattedValue");
            }
        }

        public string NodeId
        {
            get { return this.nodeId; }
            set
            {
                nodeId = value;
                OnPropertyChanged("NodeId");
            }
        }

        public string Description
        {
            get { return description; }
            set
            {
                description = value;
                OnPropertyChanged("Description");
                OnPropertyChanged("Description");
            }
        }

        public bool ValueChanged
        {
            get { return valueChanged; }
            set
            {
                valueChanged = value;
                // Raising FormattedValue here is what switches the displayed text between the
                // plain original and the "old => new" form.
                OnPropertyChanged("ValueChanged");
                OnPropertyChanged("FormattedValue");
            }
        }

        public string Code
        {
            get { return code; }
            set
            {
                code = value;
                OnPropertyChanged("Code");
                OnPropertyChanged("Code");
            }
        }
        /// <summary>
        /// Example: with original 12, CurrentValue 15 and ValueChanged true, this returns "12 =&gt;
        /// 15"; with ValueChanged false it returns "12", even when CurrentValue differs.
        /// </summary>
        public string FormattedValue
        {
            get
            {
                if (!ValueChanged)
                {
                    return originalValue;
                }

                return originalValue + " => " + CurrentValue;
            }
        }
        /// <summary>
        /// Gives text such as "CODE: 12 =&gt; 15", following the same rules as FormattedValue.
        /// </summary>
        public override string ToString()
        {
            return this.Code + ": " + this.FormattedValue;
        }

        /// <summary>
        /// Matches the concrete value type and renders it as text. Double and float use the
        /// invariant culture, so the decimal separator is always a dot. Integers, bools and enums
        /// use their default ToString. Any other type gives an empty string.
        /// </summary>
        internal static string ValueToString(IValue value)
        {
            JsonConvert.SerializeObject(value);
            switch (value)
            {
                case ScalarValue<sbyte> v_sbyte:
                    return v_sbyte.Value.ToString();

                case ScalarValue<byte> v_byte:
                    return v_byte.Value.ToString();

                case ScalarValue<ushort> v_ushort:
                    return v_ushort.Value.ToString();

                case ScalarValue<ulong> v_ulong:
                    return v_ulong.Value.ToString();

                case ScalarValue<long> v_long:
                    return v_long.Value.ToString();

                case ScalarValue<short> v_short:
                    return v_short.Value.ToString();

                case ScalarValue<uint> v_uint:
                    return v_uint.Value.ToString();

                case ScalarValue<int> v_int:
                    return v_int.Value.ToString();

                case ScalarValue<double> v_double:
                    return v_double.Value.ToString(CultureInfo.InvariantCulture);

                case ScalarValue<float> v_float:
                    return v_float.Value.ToString(CultureInfo.InvariantCulture);

                case StringValue v_string:
                    return v_string.Value;

                case BoolValue v_bool:
                    return v_bool.Value.ToString();

                case EnumValue v_enum:
                    return v_enum.Value.ToString();

                case BitfieldValue v_bit:
                    // Each bitfield entry becomes one "key => value" line, so a field with two
                    // entries shows as two lines.
                    return string.Join("\n", v_bit.Value.Select(pair => string.Format("{0} => {1}", pair.Key, pair.Value.Value)));

                case StructValue v_struct:
                    // Structs are rendered through their JSON form, and only the "elements" array
                    // is read.
                    JObject structJson = value.ToJsonObject();
                    return GetJArrayValue(structJson, "elements");

                default:
                    return "";
            }
        }


        /// <summary>
        /// Walks the object's top-level properties and, for the one whose name equals key, reads
        /// each element's name.name and value.value.numeric. Elements named "Support" are skipped.
        /// Elements whose number is "-40" are skipped unless the name contains "NOX". Kept pairs
        /// are joined as "name:value," with a trailing comma, for example "A:3,B:7,". A missing
        /// nested name or value makes the lookup throw, and the catch then turns the whole result
        /// into an empty string.
        /// </summary>
        static string GetJArrayValue(JObject valueJson, string key)
        {
            try
            {
                String keptPairs = String.Empty;

                foreach (KeyValuePair<string, JToken> item in valueJson)
                {
                    if (key == item.Key)
                    {
                        // The list is used only for its count; each element is read by index from
                        // item.Value.
                        List<JToken> list = item.Value.ToList<JToken>();
                        for (var i = 0; i < list.Count; i++)
                        {
                            JToken objToken = item.Value;
                            string name = (string)objToken[i]["name"]["name"];
                            if (name != "Support")
                            {
                                if (name.Contains("NOX"))
                                {
                                    var value = (string)objToken[i]["value"]["value"]["numeric"];
                                    keptPairs = keptPairs + name + ":" + value + ",";
                                }
                                else
                                {
                                    var value = (string)objToken[i]["value"]["value"]["numeric"];
                                    if (value != "-40")
                                        keptPairs = keptPairs + name + ":" + value + ",";
                                }
                            }
                        }
                    }

                }
                return keptPairs;
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// Replaces changedParameter.Value with a new value of the same kind parsed from the text;
        /// scalars carry over Unit and UnitGlobalDataRef from the value being replaced. A parse
        /// error, an overflow such as "300" for a byte, or an unsupported kind reaching the default
        /// case is thrown again with the parameter's code, so the caller's write fails and is shown.
        /// </summary>
        private void SetValue(Parameter changedParameter, string value)
        {
            try
            {
                // Without the edit flag the copy keeps the original value, even if CurrentValue
                // was changed.
                if (!ValueChanged)
                {
                    return;
                }

                switch (changedParameter.Value)
                {
                    case ScalarValue<sbyte> original:
                        changedParameter.Value = new ScalarValue<sbyte>(sbyte.Parse(value), original.Unit, original.UnitGlobalDataRef);
                        break;

                    case ScalarValue<byte> original:
                        changedParameter.Value = new ScalarValue<byte>(byte.Parse(value), original.Unit, original.UnitGlobalDataRef);
                        break;

                    case ScalarValue<ushort> original:
                        changedParameter.Value = new ScalarValue<ushort>(ushort.Parse(value), original.Unit, original.UnitGlobalDataRef);
                        break;

                    case ScalarValue<ulong> original:
                        changedParameter.Value = new ScalarValue<ulong>(ulong.Parse(value), original.Unit, original.UnitGlobalDataRef);
                        break;

                    case ScalarValue<long> original:
                        changedParameter.Value = new ScalarValue<long>(long.Parse(value), original.Unit, original.UnitGlobalDataRef);
                        break;

                    case ScalarValue<short> original:
                        changedParameter.Value = new ScalarValue<short>(short.Parse(value), original.Unit, original.UnitGlobalDataRef);
                        break;

                    case ScalarValue<uint> original:
                        changedParameter.Value = new ScalarValue<uint>(uint.Parse(value), original.Unit, original.UnitGlobalDataRef);
                        break;

                    case ScalarValue<int> original:
                        changedParameter.Value = new ScalarValue<int>(int.Parse(value), original.Unit, original.UnitGlobalDataRef);
                        break;

                    case ScalarValue<double> original:
                        changedParameter.Value = new ScalarValue<double>(double.Parse(value, CultureInfo.InvariantCulture), original.Unit, original.UnitGlobalDataRef);
                        break;

                    case ScalarValue<float> original:
                        changedParameter.Value = new ScalarValue<float>(float.Parse(value, CultureInfo.InvariantCulture), original.Unit, original.UnitGlobalDataRef);
                        break;

                    case StringValue _:
                        changedParameter.Value = new StringValue(value);
                        break;

                    case BoolValue _:
                        // bool.Parse accepts "True" or "False" in any letter case, which matches
                        // the text ValueToString produces for BoolValue.
                        changedParameter.Value = new BoolValue(bool.Parse(value));
                        break;

                    case EnumValue _:
                        // Enum text must be a whole number, because it is parsed as a long.
                        changedParameter.Value = new EnumValue(long.Parse(value));
                        break;

                    default:
                        throw new ArgumentException($"Unsupported primitive value type: {changedParameter.Value.GetType()}");
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException(changedParameter.ParameterCode + ": " + ex.Message, ex);
            }
        }
    }
}
