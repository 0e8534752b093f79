/*
 * Header carried by requests and responses. Validation requires Caller, CallerVersion and
 * TransactionId; the other fields are optional strings.
 */
using System.ComponentModel.DataAnnotations;

namespace Torronix.GDSP.NAMS.Contract
{
    public class Header
    {
        [Required]
        public string Caller { get; set; }
        [Required]
        public string CallerVersion { get; set; }
        public string MachineId { get; set; }
        public string MessageId { get; set; }
        public string ModuleName { get; set; }
        public string ModuleVersion { get; set; }
        [Required]
        public string TransactionId { get; set; }
    }
}
