/*
 * Request with the shared header and a ReportProgrammingChangesRequestBody.
 */
namespace Torronix.GDSP.NAMS.Contract.ReportProgrammingChanges
{
    public class ReportProgrammingChangesRequest : RequestBase<ReportProgrammingChangesRequestBody>
    {
    }
}
