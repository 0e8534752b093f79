/*
 * A boolean value, recognised by ValueConverter through its Bool property.
 */
using System.ComponentModel.DataAnnotations;

namespace Torronix.GDSP.NAMS.Contract.Values
{
    public class BoolValue : IValue
    {
        [Required]
        public bool Bool { get; set; }
    }
}
