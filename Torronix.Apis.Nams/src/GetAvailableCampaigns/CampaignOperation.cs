/*
 * One operation within a campaign, naming its kit and operation numbers, a description and the
 * node ids it covers; ToString gives a bracketed one-line summary of these fields.
 */
using System.Collections.Generic;
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.Nams.GetAvailableCampaigns
{
    public class CampaignOperation
    {
        public string KitNo { get; set; }
        public string OperationNo { get; set; }
        public string OperationDescription { get; set; }
        public IEnumerable<NodeId> NodeIds { get; set; }

        public override string ToString()
        {
            return $"[KitNo={KitNo}, OperationNo={OperationNo}, OperationDescription={OperationDescription}, Nodes={NodeIds}]";
        }
    }
}
