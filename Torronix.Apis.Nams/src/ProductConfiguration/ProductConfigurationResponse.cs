/*
 * Client-side product configuration reply; NamsClient maps into it and returns only Product.
 */
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.Nams.ProductConfiguration
{
    internal class ProductConfigurationResponse
    {
        public Header Header { get; set; }
        public Result Result { get; set; }
        public Product Product { get; set; }
    }
}
