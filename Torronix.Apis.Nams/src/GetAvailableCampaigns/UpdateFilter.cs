/*
 * Chooses which updates GetAvailableCampaigns looks for; Campaign is the only choice.
 */
namespace Torronix.Apis.Nams.GetAvailableCampaigns
{
    public enum UpdateFilter
    {
        Campaign
    }
}
