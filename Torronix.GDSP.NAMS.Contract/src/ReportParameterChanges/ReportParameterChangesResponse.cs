/*
 * Response with the shared header and a ReportParameterChangesResponseBody.
 */
namespace Torronix.GDSP.NAMS.Contract.ReportParameterChanges
{
    public class ReportParameterChangesResponse : ResponseBase<ReportParameterChangesResponseBody>
    {
    }
}
