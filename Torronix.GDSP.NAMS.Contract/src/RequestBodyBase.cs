/*
 * Base of request bodies, requiring a Requester on each.
 */
using System.ComponentModel.DataAnnotations;

namespace Torronix.GDSP.NAMS.Contract
{
    public abstract class RequestBodyBase
    {
        [Required]
        public Requester Requester { get; set; }
    }
}
