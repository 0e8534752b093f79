/*
 * Response with the shared header and an OrderSoftwareResponseBody.
 */
namespace Torronix.GDSP.NAMS.Contract.OrderSoftware
{
    public class OrderSoftwareResponse : ResponseBase<OrderSoftwareResponseBody>
    {
    }
}
