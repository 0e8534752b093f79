/*
 * Request with the shared header and an OrderSoftwareRequestBody.
 */
namespace Torronix.GDSP.NAMS.Contract.OrderSoftware
{
    public class OrderSoftwareRequest : RequestBase<OrderSoftwareRequestBody>
    {
    }
}
