/*
 * Chooses the Module subtype from the properties a JSON object has, compared in lowercase by the
 * base converter. SerialNumber selects a hardware module and FieldNumber selects the Tea2 form,
 * which gives four outcomes.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Torronix.GDSP.NAMS.Contract.Converters
{
    [JsonConverterFor(typeof(Module))]
    public class ModuleConverter : JsonConverterBase<Module>
    {
        protected override Module Deserialize(JObject jObject, List<string> memberNames)
        {
            // For example, an object with serialNumber and fieldNumber becomes a
            // Tea2HardwareModule, and one with neither becomes a plain Module.
            if (memberNames.Contains("SerialNumber".ToLowerInvariant()))
            {
                if (!memberNames.Contains("FieldNumber".ToLowerInvariant()))
                {
                    return jObject.ToObject<HardwareModule>();
                }
                else
                {
                    return jObject.ToObject<Tea2HardwareModule>();
                }
            }

            if (!memberNames.Contains("FieldNumber".ToLowerInvariant()))
            {
                return jObject.ToObject<Module>();
            }
            else
            {
                return jObject.ToObject<Tea2Module>();
            }
        }
    }
}
