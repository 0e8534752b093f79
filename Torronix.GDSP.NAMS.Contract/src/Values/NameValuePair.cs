/*
 * A named value used by struct and bitfield values. ValueConverter resolves Value, which lets
 * values nest.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Torronix.GDSP.NAMS.Contract.Converters;

namespace Torronix.GDSP.NAMS.Contract.Values
{
    public class NameValuePair
    {
        [Required]
        public Name Name { get; set; }
        [Required]
        [JsonConverter(typeof(ValueConverter))]
        public IValue Value { get; set; }
    }
}
