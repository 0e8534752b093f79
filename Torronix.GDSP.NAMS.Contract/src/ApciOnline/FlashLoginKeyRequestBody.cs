/*
 * Body carrying the required part number of a flash login key request.
 */
using System.ComponentModel.DataAnnotations;

namespace Torronix.GDSP.NAMS.Contract.ApciOnline
{
    public class FlashLoginKeyRequestBody
    {
        [Required]
        public string PartNumber { get; set; }
    }
}
