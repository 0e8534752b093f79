using System.Linq;
using BeldaRen.ViewModels;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Parameters.Values;

namespace BeldaRen.Models
{
    /// <summary>
    /// A parameter read from the vehicle as the reset routines list it: its code, its value as
    /// text and the value's unit; a time stamp (a record of its year, month, day, hour, minute and
    /// second) also as its date and its time of day.
    /// </summary>
    public class ParameterModel
    {
        public ParameterModel(Parameter parameter)
        {
            Code = parameter.ParameterCode;
            ParameterName = parameter.ParameterCode;
            CurrentValue = ParameterItem.ValueToString(parameter.Value);
            Unit = parameter.Value?.GetType().GetProperty("Unit")?.GetValue(parameter.Value) as string;
            if (parameter.Value is StructValue stamp)
            {
                StrDate = Parts(stamp, "-", "Day", "Month", "Year");
                StrTime = Parts(stamp, ":", "Hour", "Minute", "Second");
            }
        }

        public string Code { get; }
        public string ParameterName { get; }
        public string CurrentValue { get; }
        public string Unit { get; }
        public string StrDate { get; }
        public string StrTime { get; }

        /// <summary>The named members of a record that it holds, each of two digits at least, joined by the separator.</summary>
        private static string Parts(StructValue record, string separator, params string[] members)
        {
            return string.Join(separator, members.Where(record.Value.ContainsKey).Select(member => ParameterItem.ValueToString(record.Value[member]).PadLeft(2, '0')));
        }
    }
}
