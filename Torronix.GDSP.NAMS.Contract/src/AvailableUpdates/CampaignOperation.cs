/*
 * One operation of a campaign update, with its node, number, description and kit number.
 */
using Newtonsoft.Json;
using Torronix.GDSP.NAMS.Contract.Converters;

namespace Torronix.GDSP.NAMS.Contract.AvailableUpdates
{
    public class CampaignOperation
    {
        /// <summary>
        /// NodeIdConverter yields a Tea2PlusNodeId when the JSON has NodeName, a Tea2NodeId when it
        /// has Mid, and null otherwise.
        /// </summary>
        [JsonConverter(typeof(NodeIdConverter))]
        public INodeId NodeId { get; set; }

        public string Number { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// 7-digit SCC number.
        /// </summary>
        public string KitNumber { get; set; }
    }
}
