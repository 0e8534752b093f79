/*
 * A campaign from an available-campaigns response: its number, its description and the operations
 * it offers.
 */
using System.Collections.Generic;

namespace Torronix.Apis.Nams.GetAvailableCampaigns
{
    public class Campaign
    {
        public string CampaignNo { get; set; }
        public string CampaignDescription { get; set; }
        public List<CampaignOperation> CampaignOperations { get; set; }
    }
}
