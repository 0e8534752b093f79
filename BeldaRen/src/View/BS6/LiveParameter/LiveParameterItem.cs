/*
 * Wraps one control-unit parameter so a list view can show its value as text and let the user edit
 * that text. The constructor turns the parameter's typed value into a string once and keeps it as
 * the fixed original. Edits go through CurrentValue, and the ValueChanged flag decides both
 * whether FormattedValue shows an "old => new" pair and whether GetChangedParameter applies the
 * edit. GetChangedParameter copies the original parameter and then parses the edited text back
 * into the same value type through SetValue. ValueToString and its struct helpers read struct
 * values through their JSON form, pulling named elements out of an "elements" array.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Parameters.MetaData;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BeldaRen.View.BS6.LiveParameter
{
    using Parameter = Torronix.Apis.Domain.Parameters.Parameter;
    public class LiveParameterItem : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Never reassigned after construction, so GetChangedParameter always starts from the
        /// values the item was created with.
        /// </summary>
        readonly Parameter originalParameter;
        /// <summary>
        /// Static, so it is shared by all instances and holds whichever parameter was passed to the
        /// most recently constructed item.
        /// </summary>
        static Parameter para;
        /// <summary>
        /// Fixed text form of the value at construction time; FormattedValue always shows it first.
        /// </summary>
        readonly string originalValue;
        string currentValue;
        string nodeId;
        string description;
        bool valueChanged;
        string code;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Keeps "NoPCode" when construction fails before the parameter's code is read, for example
        /// when a null parameter throws on the next line.
        /// </summary>
        public string ParameterCode = "NoPCode";

        //Paramer original Parameter
        public LiveParameterItem(Parameter originalParameter)
        {
            try
            {
                para = originalParameter;
                ParameterCode = originalParameter.ParameterCode;
                this.originalParameter = originalParameter;
                // Called with empty Description and KeyName, so a struct value here never takes
                // the CVN_MSW/CALID_MSW branch and only matches an element whose name equals the
                // empty KeyName.
                originalValue = ValueToString(originalParameter.Value,"","");
                // Assigned through the property rather than the field, so listeners are told about
                // CurrentValue and FormattedValue from the start.
                CurrentValue = originalValue;
                Code = originalParameter.ParameterCode;
            }
            catch (Exception)
            {
            }

        }
        
        //Giving modified Parameter
        public Parameter GetChangedParameter()
        {
            // Copies code, group, metadata, original value and access mode. If ValueChanged is
            // false or the text fails to parse, the copy keeps the original value. For example, a
            // byte parameter edited to "300" overflows byte.Parse, and the copy still holds the
            // old byte.
            var changedParameter = new Parameter(
                originalParameter.ParameterCode, 
                originalParameter.ParameterGroup, 
                originalParameter.MetaData, 
                originalParameter.Value, 
                originalParameter.AccessMode);
            SetValue(changedParameter, CurrentValue);
            return changedParameter;
        }

        //Giving original Parameter
        public Parameter GetOriginalParameter()
        {
            // Returns the same reference passed to the constructor, so changes made through it are
            // visible to every holder of that parameter.
            return originalParameter;
        }

        public IMetaData MetaData
        {
            get { return originalParameter.MetaData; }
        }

        public string CurrentValue
        {
            get { return currentValue; }
            set
            {
                // Setting this does not set ValueChanged. Callers must set ValueChanged
                // themselves, or the edit is neither displayed nor applied by GetChangedParameter.
                currentValue = value;
                OnPropertyChanged();
                // FormattedValue reads CurrentValue, so bindings to it must refresh whenever the
                // edit text changes.
                OnPropertyChanged(nameof(FormattedValue));
            }
        }

        public string NodeId
        {
            get { return nodeId; }
            set
            {
                nodeId = value;
                OnPropertyChanged();
			}
        }
        public string Description
        {
            get { return description; }
            set
            {
                description = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Description));
            }
        }
        public bool ValueChanged
        {
            get { return valueChanged; }
            set
            {
                valueChanged = value;
                 OnPropertyChanged();
                OnPropertyChanged(nameof(ValueChanged));
            }
        }
        public string Code
        {
            get { return code; }
            set
            {
                code = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Code));
            }
        }
        /// <summary>
        /// Example: original "12", current "15" and ValueChanged true give "12 =&gt; 15". With
        /// ValueChanged false, only "12" is shown, whatever CurrentValue holds.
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
         
        public override string ToString()
        {
            // Produces, for example, "P1: 12 => 15" for a changed item with code P1.
            return Code + ": " + FormattedValue;
        }

        /// <summary>
        /// Picks a text form by matching the runtime value type. Any exception, such as a parse
        /// failure or a missing JSON member, yields an empty string instead of propagating.
        /// </summary>
        internal static string ValueToString(IValue value, string Description, string KeyName)
        {
           
            try
            {
                var json = JsonConvert.SerializeObject(value);
                
                
                switch (value)
                {
                    case ScalarValue<sbyte> v:
                        return v.Value.ToString();
                    case ScalarValue<byte> v:
                        return v.Value.ToString();
                    case ScalarValue<ushort> v:
                        return v.Value.ToString();
                    case ScalarValue<ulong> v:
                        return v.Value.ToString();
                    case ScalarValue<long> v:
                        return v.Value.ToString();
                    case ScalarValue<short> v:
                        return v.Value.ToString();
                    case ScalarValue<uint> v:
                        return v.Value.ToString();
                    case ScalarValue<int> v:
                        return v.Value.ToString();
                    case ScalarValue<double> v:
                        // Two decimals in the current culture. For example, 3.14159 becomes
                        // "3.14", or "3,14" where the culture uses a comma separator.
                        return string.Format("{0:0.00}", v.Value); 
                    case ScalarValue<float> v:
                        return string.Format("{0:0.00}", v.Value);
                    case StringValue v:
                        return v.Value;
                    case BoolValue v:
                        return v.Value.ToString();
                    case EnumValue v:
                        return v.Value.ToString();
                    case BitfieldValue v:
                        // Each bitfield entry goes on its own line as "key => value", in the order
                        // the dictionary enumerates them.
                        return string.Join("\n", v.Value.Select(pair => $"{pair.Key} => {pair.Value.Value}"));

                    case StructValue v:
                        // These two keys collect several checksum and ID elements into one line.
                        // Every other key reads just the element whose name matches KeyName.
                        if (KeyName == "CVN_MSW" || KeyName == "CALID_MSW")
                        {
                            return GetAllStructValue(value.ToJsonObject(), "elements", Description, KeyName);
                        }
                        return GetStructValue(value.ToJsonObject(), "elements", Description, KeyName);

                    case ArrayValue v:

                        string lastPositiveNumeric = string.Empty;
                        // Keeps the numeric text of the last element whose value is above zero.
                        // Numerics 0, 5, 0, 2 give "2", and all zeros or an empty array give "".
                        foreach (IValue element in v.Value)
                        {
                            string numericValues = element.ToJsonObject()["numeric"].ToString();
                            // Invariant culture, so a dot is always read as the decimal separator
                            // whatever the device locale.
                            if (double.Parse(numericValues, CultureInfo.InvariantCulture) > 0)
                            {
                                lastPositiveNumeric = numericValues;
                            }
                        }
                        return lastPositiveNumeric;

                    default:
                        return "";
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        private static string GetArrayValue(JObject valueJson, string key, string Description, string KeyName)
        {
            try
            {
                string value = string.Empty;
                foreach (var originalProperties in valueJson)
                {
                    if (key == originalProperties.Key)
                    {
                        var properties = originalProperties.Value.ToList();
                        for (int i = 0; i < properties.Count; i++)
                        {
                            var obj = originalProperties.Value;
                            string elementName;
                            elementName = (string)obj[i]["name"]["name"];
                            if (elementName == KeyName)
                            {
                                value = (string)obj[i]["value"]["value"]["numeric"];
                            }
                        }
                    }
                }
                return value;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Scans the "elements" array of the struct's JSON and compares each element's name.name
        /// with KeyName. It returns value.value.numeric of the last match, or "" when nothing
        /// matches.
        /// </summary>
        private static string GetStructValue(JObject valueJson, string key, string Description, string KeyName)
        {
            try
            {
                string value = string.Empty;
                foreach (var originalProperties in valueJson)
                {
                    if (key == originalProperties.Key)
                    {
                        var properties = originalProperties.Value.ToList();
                        for (int i = 0; i < properties.Count; i++)
                        {
                            var obj = originalProperties.Value;
                            string elementName;
                            elementName = (string)obj[i]["name"]["name"];
                            if (elementName == KeyName)
                            {
                                // A later element with the same name overwrites an earlier match,
                                // so duplicates resolve to the last one.
                                value = (string)obj[i]["value"]["value"]["numeric"];
                            }
                        }
                    }
                }
                return value;
            }
            catch (Exception)
            {
                return "";
            }
        }

        //CVN_MSW:,CALID_MSW: values
        private static string GetAllStructValue(JObject valueJson, string key, string Description, string KeyName)
        {
            try
            {
                string value = string.Empty;
                foreach (var originalProperties in valueJson)
                {
                    if (key == originalProperties.Key)
                    {
                        var properties = originalProperties.Value.ToList();
                        for (int i = 0; i < properties.Count; i++)
                        {
                            var obj = originalProperties.Value;
                            string elementName;
                            elementName = (string)obj[i]["name"]["name"];
                            if (elementName == "CVN_MSW")
                            {
                                var nameAndValue = elementName + " : " + (string)obj[i]["value"]["value"]["numeric"];
                                value = value + "   " + nameAndValue;
                            }
                            else if (elementName == "CVN_Dataset")
                            {
                                var nameAndValue = elementName + " : " + (string)obj[i]["value"]["value"]["numeric"];
                                value = value + "   " + nameAndValue;
                            }
                            else if (elementName == "CALID_MSW")
                            {
                                // CALID entries are read from the "text" member, while CVN entries
                                // above are read from "numeric".
                                var nameAndValue = elementName + " : " + (string)obj[i]["value"]["value"]["text"];
                                value = value + "   " + nameAndValue;
                            }
                            else if (elementName == "CALID_Dataset")
                            {
                                var nameAndValue = elementName + " : " + (string)obj[i]["value"]["value"]["text"];
                                value = value + "   " + nameAndValue;
                            }
                        }
                    }
                }
                return value;
            }
            catch (Exception)
            {
                return "";
            }
        }

        //Setting the value
        void SetValue(Parameter changedParameter, string value)
        {
            try
            {
                // Without this guard an unedited item would be re-parsed from its display text;
                // returning here leaves the copied original value untouched.
                if (!ValueChanged)
                {
                    return;
                }

                // Matches on the copied value's runtime type so the edited text is parsed back
                // into the same kind of value.
                switch (changedParameter.Value)
                {
                    case ScalarValue<sbyte> s1:
                        // Keeps the original unit and unit data reference. Only the number
                        // changes, and parsing uses the current culture.
                        changedParameter.Value = new ScalarValue<sbyte>(sbyte.Parse(value), s1.Unit, s1.UnitGlobalDataRef);
                        break;
                    case ScalarValue<byte> s:
                        changedParameter.Value = new ScalarValue<byte>(byte.Parse(value), s.Unit, s.UnitGlobalDataRef);
                        break;
                    case ScalarValue<ushort> s:
                        changedParameter.Value = new ScalarValue<ushort>(ushort.Parse(value), s.Unit, s.UnitGlobalDataRef);
                        break;
                    case ScalarValue<ulong> s:
                        changedParameter.Value = new ScalarValue<ulong>(ulong.Parse(value), s.Unit, s.UnitGlobalDataRef);
                        break;
                    case ScalarValue<long> s:
                        changedParameter.Value = new ScalarValue<long>(long.Parse(value), s.Unit, s.UnitGlobalDataRef);
                        break;
                    case ScalarValue<short> s:
                        changedParameter.Value = new ScalarValue<short>(short.Parse(value), s.Unit, s.UnitGlobalDataRef);
                        break;
                    case ScalarValue<uint> s:
                        changedParameter.Value = new ScalarValue<uint>(uint.Parse(value), s.Unit, s.UnitGlobalDataRef);
                        break;
                    case ScalarValue<int> s:
                        changedParameter.Value = new ScalarValue<int>(int.Parse(value), s.Unit, s.UnitGlobalDataRef);
                        break;
                    case ScalarValue<double> s:
                        changedParameter.Value = new ScalarValue<double>(double.Parse(value), s.Unit, s.UnitGlobalDataRef);
                        break;
                    case ScalarValue<float> s:
                        changedParameter.Value = new ScalarValue<float>(float.Parse(value), s.Unit, s.UnitGlobalDataRef);
                        break;
                    case StringValue _:
                        changedParameter.Value = new StringValue(value);
                        break;
                    case BoolValue _:
                        // bool.Parse accepts "true" or "false" in any letter case and throws on
                        // anything else. The catch below then leaves the original value in place.
                        changedParameter.Value = new BoolValue(bool.Parse(value));
                        break;
                    case EnumValue _:
                        // The edited text must be the numeric enum value, not a display name,
                        // because it is parsed as a long.
                        changedParameter.Value = new EnumValue(long.Parse(value));
                        break;
                    // Bitfield, struct and array values land here. The exception is caught below,
                    // so such parameters always keep their original value in GetChangedParameter.
                    default:
                        throw new ArgumentException($"Unsupported primitive value type: {value.GetType()}");
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
