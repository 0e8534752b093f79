/*
 * Turns each update object that has an SccNumber property, in any letter case, into a
 * CampaignUpdate. Every other object becomes null, which the base converter keeps as a null list
 * entry.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Torronix.GDSP.NAMS.Contract.AvailableUpdates;

namespace Torronix.GDSP.NAMS.Contract.Converters
{
    [JsonConverterFor(typeof(IUpdate))]
    public class UpdateConverter : JsonConverterBase<IUpdate>
    {
        protected override IUpdate Deserialize(JObject jObject, List<string> memberNames)
        {
            if (memberNames.Where(x => memberNames.Contains("SccNumber".ToLowerInvariant())).Any())
            {
                return jObject.ToObject<CampaignUpdate>();
            }

            return null;
        }
    }
}
