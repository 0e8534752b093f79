/*
 * Response body giving a key as required modulus and exponent strings, plus the inherited Result.
 */
using System.ComponentModel.DataAnnotations;

namespace Torronix.GDSP.NAMS.Contract.ApciOnline
{
    public class FlashLoginKeyResponseBody : ResponseBodyBase
    {
        [Required]
        public string Modulus { get; set; }

        [Required]
        public string Exponent { get; set; }
    }
}
