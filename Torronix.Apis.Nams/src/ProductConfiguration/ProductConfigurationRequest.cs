/*
 * Asks for a vehicle's configuration by chassis id, with a content filter and two flags,
 * optionally narrowed to listed node ids.
 */
using System.Collections.Generic;
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.Nams.ProductConfiguration
{
    public class ProductConfigurationRequest : NamsRequest
    {
        public ChassisId ChassisId { get; set; }
        public ContentFilterType ContentFilter { get; set; }
        public bool CheckSwLock { get; set; }
        public bool Bea2BodyCapable { get; set; }
        public IList<NodeId> NodeFilter { get; set; }

        /// <summary>
        /// Like the parameter report, this passes null as the base's job identifier.
        /// </summary>
        public ProductConfigurationRequest(string deviceId) : base(deviceId, null)
        {
        }
    }
}
