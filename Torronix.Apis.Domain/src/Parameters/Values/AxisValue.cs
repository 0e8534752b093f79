/*
 * Same ordered list and equality as ArrayValue, but serialized under an "axis" property instead of
 * "array".
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Torronix.Apis.Domain.Parameters.Values
{
    public class AxisValue : ArrayValue
    {
        public AxisValue(IReadOnlyList<IValue> value) : base(value)
        {
        }

        public override JObject ToJsonObject()
        {
            dynamic jobj = new JObject();
            var val = new JArray();

            foreach (var v in Value)
            {
                val.Add(v.ToJsonObject());
            }

            // The only difference from the base serialization is this key.
            jobj.axis = val;

            return jobj;
        }
    }
}
