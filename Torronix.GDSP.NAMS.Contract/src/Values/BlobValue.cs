/*
 * Raw bytes, which Newtonsoft reads from a base64 string.
 */
using System.ComponentModel.DataAnnotations;

namespace Torronix.GDSP.NAMS.Contract.Values
{
    public class BlobValue : IValue
    {
        [Required]
        public byte[] Blob { get; set; }
    }
}
