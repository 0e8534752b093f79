/*
 * An array of values. The ValueConverter on the property reads the JSON array element by element
 * and resolves each element's IValue type.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Torronix.GDSP.NAMS.Contract.Converters;

namespace Torronix.GDSP.NAMS.Contract.Values
{
    public class ArrayValue : IValue
    {
        [Required]
        [JsonConverter(typeof(ValueConverter))]
        public IEnumerable<IValue> Array { get; set; }
    }
}
