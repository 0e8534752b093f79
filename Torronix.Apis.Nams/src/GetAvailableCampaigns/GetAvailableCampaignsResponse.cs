/*
 * Reply to GetAvailableCampaigns: the campaigns found, plus the call's Result.
 */
using System.Collections.Generic;

namespace Torronix.Apis.Nams.GetAvailableCampaigns
{
    public class GetAvailableCampaignsResponse
    {
        public List<Campaign> Campaigns { get; set; }
        public Result Result { get; set; }
    }
}
