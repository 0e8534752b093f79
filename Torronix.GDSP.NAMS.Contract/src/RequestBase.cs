/*
 * Envelope of a header plus a typed body. The constraint limits bodies to RequestBodyBase types,
 * so each body carries a Requester.
 */
using System.ComponentModel.DataAnnotations;

namespace Torronix.GDSP.NAMS.Contract
{
    public abstract class RequestBase<TRequestBody> where TRequestBody : RequestBodyBase
    {
        [Required]
        public Header Header { get; set; }
        [Required]
        public TRequestBody Body { get; set; }
    }
}
