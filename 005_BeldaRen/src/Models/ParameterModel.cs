using BeldaRen.ViewModels;
using Torronix.Apis.Domain.Parameters;

namespace BeldaRen.Models
{
    /// <summary>
    /// A parameter read from the vehicle as the reset routines list it: its code, its value as
    /// text and the value's unit.
    /// </summary>
    public class ParameterModel
    {
        public ParameterModel(Parameter parameter)
        {
            Code = parameter.ParameterCode;
            ParameterName = parameter.ParameterCode;
            CurrentValue = ParameterItem.ValueToString(parameter.Value);
            Unit = parameter.Value?.GetType().GetProperty("Unit")?.GetValue(parameter.Value) as string;
        }

        public string Code { get; }
        public string ParameterName { get; }
        public string CurrentValue { get; }
        public string Unit { get; }
    }
}
