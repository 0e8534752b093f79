/*
 * Request with the shared header and an AvailableUpdatesRequestBody.
 */
namespace Torronix.GDSP.NAMS.Contract.AvailableUpdates
{
    public class AvailableUpdatesRequest : RequestBase<AvailableUpdatesRequestBody>
    {
    }
}
