/*
 * Body asking for a product's configuration. NodeFilter entries go through NodeIdConverter, so
 * each becomes a Tea2PlusNodeId, a Tea2NodeId, or null when neither NodeName nor Mid appears.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Torronix.GDSP.NAMS.Contract.Converters;

namespace Torronix.GDSP.NAMS.Contract.ProductConfiguration
{
    public class ProductConfigurationRequestBody : RequestBodyBase
    {
        [Required]
        public ProductId ProductId { get; set; }
        public bool IsBea2BodyCapable { get; set; }
        public ContentFilterType ContentFilter { get; set; }
        public bool CheckSwLock { get; set; }

        [JsonConverter(typeof(NodeIdConverter))]
        public List<INodeId> NodeFilter { get; set; }
    }
}
