/*
 * Wraps an ordered list of values and serializes it as a JSON object whose single "array" property
 * holds each element's own JSON object, in list order; equality compares elements pairwise through
 * their own Equals.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Torronix.Apis.Domain.Parameters.Values
{
    public class ArrayValue : IValue
    {
        public IReadOnlyList<IValue> Value { get; }

        public ArrayValue(IReadOnlyList<IValue> value)
        {
            Value = value;
        }

        public virtual JObject ToJsonObject()
        {
            dynamic jobj = new JObject();
            var val = new JArray();

            foreach (var v in Value)
            {
                val.Add(v.ToJsonObject());
            }

            jobj.array = val;

            return jobj;
        }

        public override bool Equals(object obj)
        {
            // Because the cast accepts subclasses, an AxisValue with the same elements also counts
            // as equal here.
            var other = obj as ArrayValue;

            return other != null && other.Value.SequenceEqual(Value);
        }

        public override int GetHashCode()
        {
            // The hash comes from the elements in order, so two equal arrays backed by different
            // lists hash the same.
            return ContentHash.Ordered(-1937169414, Value);
        }
    }
}
