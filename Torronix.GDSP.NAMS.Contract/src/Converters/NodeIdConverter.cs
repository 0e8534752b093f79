/*
 * Picks the INodeId implementation from the JSON object's property names, compared in lowercase.
 * NodeName wins over Mid, and an object with neither becomes null, also inside lists.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Torronix.GDSP.NAMS.Contract.Converters
{
    [JsonConverterFor(typeof(INodeId))]
    public class NodeIdConverter : JsonConverterBase<INodeId>
    {
        protected override INodeId Deserialize(JObject jObject, List<string> memberNames)
        {
            if (memberNames.Contains("NodeName".ToLowerInvariant()))
            {
                return jObject.ToObject<Tea2PlusNodeId>();
            }
            else if (memberNames.Contains("Mid".ToLowerInvariant()))
            {
                return jObject.ToObject<Tea2NodeId>();
            }

            return null;
        }
    }
}
