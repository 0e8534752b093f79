/*
 * A number with unit text and a unit reference. ValueConverter recognises it only by
 * UnitReference, not by Numeric.
 */
using System.ComponentModel.DataAnnotations;

namespace Torronix.GDSP.NAMS.Contract.Values
{
    public class ScalarValue : IValue
    {
        [Required]
        public string Unit { get; set; }
        [Required]
        public string UnitReference { get; set; }
        [Required]
        public double Numeric { get; set; }
    }
}
