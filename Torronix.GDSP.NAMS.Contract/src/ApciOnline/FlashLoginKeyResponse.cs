/*
 * Response wrapping a FlashLoginKeyResponseBody in the shared header and body layout.
 */
namespace Torronix.GDSP.NAMS.Contract.ApciOnline
{
    public class FlashLoginKeyResponse : ResponseBase<FlashLoginKeyResponseBody>
    {
    }
}
