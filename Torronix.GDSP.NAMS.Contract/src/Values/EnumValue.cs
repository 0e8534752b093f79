/*
 * An enumerated value as a long code with its required name.
 */
using System.ComponentModel.DataAnnotations;

namespace Torronix.GDSP.NAMS.Contract.Values
{
    public class EnumValue : IValue
    {
        [Required]
        public long EnumVal { get; set; }
        [Required]
        public Name Name { get; set; }
    }
}
