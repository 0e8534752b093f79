/*
 * Base of response bodies, requiring a Result on each.
 */
using System.ComponentModel.DataAnnotations;

namespace Torronix.GDSP.NAMS.Contract
{
    public abstract class ResponseBodyBase
    {
        [Required]
        public Result Result { get; set; }
    }
}
