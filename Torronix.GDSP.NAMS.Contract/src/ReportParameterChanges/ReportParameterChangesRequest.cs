/*
 * Request with the shared header and a ReportParameterChangesRequestBody.
 */
namespace Torronix.GDSP.NAMS.Contract.ReportParameterChanges
{
    public class ReportParameterChangesRequest : RequestBase<ReportParameterChangesRequestBody>
    {
    }
}
