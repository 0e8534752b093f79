using System.ComponentModel.DataAnnotations;

namespace Torronix.GDSP.NAMS.Contract
{
    /// <summary>
    /// The requested operation. Type is required, while the kit and campaign numbers are optional
    /// strings.
    /// </summary>
    public class Operation
    {
        [Required]
        public ActionType Type { get; set; }
        public string KitNo { get; set; }
        public string CampaignNo { get; set; }
    }
}
