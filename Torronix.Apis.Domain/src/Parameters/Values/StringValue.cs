/*
 * Wraps a plain text value and serializes it as a JSON object with a single text key. Equality is
 * ordinal string comparison, and the hash adds the string's hash to a fixed seed, so a null value
 * still hashes.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Torronix.Apis.Domain.Parameters.Values
{
    public class StringValue : IValue
    {
        public string Value { get; }

        public StringValue(string value)
        {
            this.Value = value;
        }

        public JObject ToJsonObject()
        {
            dynamic o = new JObject();

            o.text = this.Value;

            return o;
        }

        public override bool Equals(object obj)
        {
            if (obj is StringValue other)
            {
                return this.Value == other.Value;
            }

            return false;
        }
        
        public override int GetHashCode()
        {
            return -1937169414 + EqualityComparer<string>.Default.GetHashCode(this.Value);
        }
    }
}
