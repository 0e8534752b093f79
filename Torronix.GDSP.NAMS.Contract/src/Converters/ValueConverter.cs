/*
 * Resolves an IValue from the first marker property found, tested in this order: Elements, Array,
 * BitField, Blob, EnumVal, Bool, Text, UnitReference. An object with no marker gives null. Values
 * nested in struct, array and bitfield entries return here through their own ValueConverter
 * attributes, so trees of any depth are read.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Torronix.GDSP.NAMS.Contract.Converters
{
    [JsonConverterFor(typeof(Values.IValue))]
    public class ValueConverter : JsonConverterBase<Values.IValue>
    {
        protected override Values.IValue Deserialize(JObject jObject, List<string> memberNames)
        {
            // Order decides when an object has several markers: one with both Elements and Text is
            // read as a StructValue.
            if (memberNames.Contains("Elements".ToLowerInvariant()))
            {
                return jObject.ToObject<Values.StructValue>();
            }

            if (memberNames.Contains("Array".ToLowerInvariant()))
            {
                return jObject.ToObject<Values.ArrayValue>();
            }

            if (memberNames.Contains("BitField".ToLowerInvariant()))
            {
                return jObject.ToObject<Values.BitfieldValue>();
            }

            if (memberNames.Contains("Blob".ToLowerInvariant()))
            {
                return jObject.ToObject<Values.BlobValue>();
            }

            if (memberNames.Contains("EnumVal".ToLowerInvariant()))
            {
                return jObject.ToObject<Values.EnumValue>();
            }

            if (memberNames.Contains("Bool".ToLowerInvariant()))
            {
                return jObject.ToObject<Values.BoolValue>();
            }

            if (memberNames.Contains("Text".ToLowerInvariant()))
            {
                return jObject.ToObject<Values.StringValue>();
            }

            // A scalar is recognised only by UnitReference, so an object holding just Numeric and
            // Unit falls through to null.
            if (memberNames.Contains("UnitReference".ToLowerInvariant()))
            {
                return jObject.ToObject<Values.ScalarValue>();
            }

            return null;
        }
    }
}
