/*
 * Holds a numeric value together with its unit text and unit reference, and serializes all three
 * into a JSON object. T is limited to comparable, formattable value types such as int or double.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Torronix.Apis.Domain.Parameters.Values
{
    public class ScalarValue<T> : IValue
        where T : struct, IComparable, IComparable<T>, IEquatable<T>, IFormattable
    {
        public T Value { get; }
        public string Unit { get; }
        public string UnitGlobalDataRef { get; }

        public ScalarValue(T value, string unit, string unitGlobalDataRef)
        {
            this.Value = value;
            this.Unit = unit;
            this.UnitGlobalDataRef = unitGlobalDataRef;
        }

        /// <summary>
        /// Builds the object by dynamic member assignment on a JObject, so the member names become
        /// the JSON keys unit, unitReference and numeric.
        /// </summary>
        public JObject ToJsonObject()
        {
            dynamic o = new JObject();

            o.unit = this.Unit;
            o.unitReference = this.UnitGlobalDataRef;
            o.numeric = this.Value;

            return o;
        }

        public override bool Equals(object obj)
        {
            // All three fields must match. Value is compared with T's own Equals, and both strings
            // with ordinal equality, so units "m" and "M" differ.
            if (obj is ScalarValue<T> other && other.Value.Equals(this.Value) && this.Unit == other.Unit)
            {
                return this.UnitGlobalDataRef == other.UnitGlobalDataRef;
            }
            return false;
        }

        public override int GetHashCode()
        {
            var hashCode = -1288290782;
            hashCode = hashCode * -1521134295 + EqualityComparer<T>.Default.GetHashCode(this.Value);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.Unit);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.UnitGlobalDataRef);
            return hashCode;
        }
    }
}
