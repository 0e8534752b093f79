/*
 * The Updates list is read through UpdateConverter, which builds a CampaignUpdate for each entry
 * with an SccNumber and null for any other.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Torronix.GDSP.NAMS.Contract.Converters;

namespace Torronix.GDSP.NAMS.Contract.AvailableUpdates
{
    public class AvailableUpdatesResponseBody : ResponseBodyBase
    {
        [JsonConverter(typeof(UpdateConverter))]
        public List<IUpdate> Updates { get; set; }
    }
}
