/*
 * Request with the shared header and a ProductConfigurationRequestBody.
 */
namespace Torronix.GDSP.NAMS.Contract.ProductConfiguration
{
    public class ProductConfigurationRequest : RequestBase<ProductConfigurationRequestBody>
    {
    }
}
