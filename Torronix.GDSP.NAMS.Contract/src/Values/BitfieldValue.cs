/*
 * A bitfield as named entries, each holding its own value resolved by ValueConverter.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Torronix.GDSP.NAMS.Contract.Values
{
    public class BitfieldValue : IValue
    {
        [Required]
        public IEnumerable<NameValuePair> BitField { get; set; }
    }
}
