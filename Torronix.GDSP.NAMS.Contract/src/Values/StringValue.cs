/*
 * A text value, recognised by ValueConverter through its Text property.
 */
using System.ComponentModel.DataAnnotations;

namespace Torronix.GDSP.NAMS.Contract.Values
{
    public class StringValue : IValue
    {
        [Required]
        public string Text { get; set; }
    }
}
