/*
 * An update of the campaign kind. UpdateFilter is fixed to Campaign and has no setter, so JSON
 * input cannot change it.
 */
using System.Collections.Generic;

namespace Torronix.GDSP.NAMS.Contract.AvailableUpdates
{
    public class CampaignUpdate : IUpdate
    {
        public UpdateFilterType UpdateFilter => UpdateFilterType.Campaign;

        /// <summary>
        /// 7-digit SCC number.
        /// </summary>
        public string SccNumber { get; set; }

        public string Description { get; set; }

        public List<CampaignOperation> Operations { get; set; }
    }
}
