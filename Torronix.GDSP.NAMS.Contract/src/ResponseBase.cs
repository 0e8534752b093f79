/*
 * Envelope of a header plus a typed body. Bodies must derive from ResponseBodyBase, so each one
 * holds a Result.
 */
using System.ComponentModel.DataAnnotations;

namespace Torronix.GDSP.NAMS.Contract
{
    public abstract class ResponseBase<TResponseBody> where TResponseBody : ResponseBodyBase
    {
        [Required]
        public Header Header { get; set; }
        [Required]
        public TResponseBody Body { get; set; }
    }
}
