using System.Collections.Generic;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Nams.GetAvailableCampaigns;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.StateDataParsers
{
    /// <summary>
    /// Class for containing all logic relating to parsing serialized data
    /// into <see cref="Campaign"/> instances.
    /// </summary>
    internal partial class StateCacheJsonDeserializer
    {
        /// <summary>
        /// Takes a json object that represents a <see cref="Campaign"/>
        /// object and returns an instance of the corresponding campaign.
        /// </summary>
        /// <param name="campaignJson">Json object representing a <see cref="Campaign"/> object.</param>
        /// <returns>
        /// A campaign instance corresponding
        /// to the provided json object, or null if it or its campaign number is missing.
        /// </returns>
        public Campaign GetCampaign(dynamic campaignJson)
        {
            // Only a missing object or campaign number yields null; every other field is read
            // without a null check, so a missing campaignDesc, ops, kitNo, opNo, opDesc or nodeIds
            // fails at runtime instead.
            if (campaignJson == null || campaignJson.campaignNo == null)
                return null;

            // ToString keeps numeric campaign numbers as text.
            var campaignNo = campaignJson.campaignNo.ToString();
            var campaignDescription = campaignJson.campaignDesc.ToString();

            var campaignOperations = new List<CampaignOperation>();
            // Operations keep the order they have in the JSON array; an empty array gives a
            // campaign with no operations.
            foreach (var op in campaignJson.ops)
            {
                var kitNo = op.kitNo.ToString();
                var operationNo = op.opNo.ToString();
                var operationDescription = op.opDesc.ToString();

                var nodeIds = new List<NodeId>();
                // Each node id goes through NodeParser.ParseNodeId, and its result is added as
                // returned, so duplicates and order are preserved.
                foreach (var nodeId in op.nodeIds)
                    nodeIds.Add(NodeParser.ParseNodeId(nodeId));

                campaignOperations.Add(new CampaignOperation
                {
                    NodeIds = nodeIds,
                    KitNo = kitNo,
                    OperationNo = operationNo,
                    OperationDescription = operationDescription
                });
            }

            return new Campaign
            {
                CampaignNo = campaignNo,
                CampaignDescription = campaignDescription,
                CampaignOperations = campaignOperations
            };
        }
    }
}
