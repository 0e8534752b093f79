/*
 * Holds a structure as named member values, each itself an IValue, so structures nest and
 * serialize recursively through each member's ToJsonObject. Equality sorts members by name and
 * compares each value with its own Equals.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torronix.Apis.Domain.Parameters.Values
{
    public class StructValue : IValue
    {
        public IReadOnlyDictionary<string, IValue> Value { get; }

        public StructValue(IReadOnlyDictionary<string, IValue> value)
        {
            this.Value = value;
        }

        public JObject ToJsonObject()
        {
            dynamic o = new JObject();
            var elements = new JArray();

            // Each member becomes an element object whose name and value are each wrapped one
            // level deeper; for example, member speed gives {name:{name:"speed"},
            // value:{value:{...}}}. Elements follow the dictionary's enumeration order.
            foreach (var val in this.Value)
            {
                dynamic element = new JObject();
                element.name = new JObject();
                element.name["name"] = val.Key;

                element.value = new JObject();
                element.value["value"] = val.Value.ToJsonObject();

                elements.Add(element);
            }

            o.elements = elements;

            return o;
        }

        public override bool Equals(object obj)
        {
            if (obj is StructValue other)
            {
                return other.Value.OrderBy(kv => kv.Key).SequenceEqual(this.Value.OrderBy(pair => pair.Key));
            }
            return false;
        }

        public override int GetHashCode()
        {
            return ContentHash.ByKey(-1937169414, this.Value);
        }
    }
}
