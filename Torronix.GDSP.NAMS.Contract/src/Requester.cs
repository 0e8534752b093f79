using System.ComponentModel.DataAnnotations;

namespace Torronix.GDSP.NAMS.Contract
{
    /// <summary>
    /// ClientId is always required. PartnerId is limited to eight characters and UserId to ten.
    /// </summary>
    public class Requester
    {
        [Required]
        public string ClientId { get; set; }
        /// <summary>
        /// Mandatory for workshop users.
        /// </summary>
        [MaxLength(8)]
        public string PartnerId { get; set; }
        /// <summary>
        /// Mandatory for workshop users. Left blank if not set.
        /// </summary>
        [MaxLength(10)]
        public string UserId { get; set; }
        /// <summary>
        /// For SWM debug.
        /// </summary>
        public string JobId { get; set; }
    }
}
