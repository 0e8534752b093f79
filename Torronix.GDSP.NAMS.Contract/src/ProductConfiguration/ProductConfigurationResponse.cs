/*
 * Response with the shared header and a ProductConfigurationResponseBody.
 */
namespace Torronix.GDSP.NAMS.Contract.ProductConfiguration
{
    public class ProductConfigurationResponse : ResponseBase<ProductConfigurationResponseBody>
    {
    }
}
