/*
 * A structure as named fields, tested first by ValueConverter through Elements.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Torronix.GDSP.NAMS.Contract.Values
{
    public class StructValue : IValue
    {
        [Required]
        public IEnumerable<NameValuePair> Elements { get; set; }
    }
}
