/*
 * A name with a required identifier and optional caption and caption reference strings.
 */
using System.ComponentModel.DataAnnotations;

namespace Torronix.GDSP.NAMS.Contract.Values
{
    public class Name
    {
        [Required]
        public string Identifier { get; set; }
        public string CaptionRef { get; set; }
        public string Caption { get; set; }
    }
}
