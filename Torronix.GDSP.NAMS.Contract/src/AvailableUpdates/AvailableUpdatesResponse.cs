/*
 * Response with the shared header and an AvailableUpdatesResponseBody.
 */
namespace Torronix.GDSP.NAMS.Contract.AvailableUpdates
{
    public class AvailableUpdatesResponse : ResponseBase<AvailableUpdatesResponseBody>
    {
    }
}
