/*
 * Response with the shared header and a ReportProgrammingChangesResponseBody.
 */
namespace Torronix.GDSP.NAMS.Contract.ReportProgrammingChanges
{
    public class ReportProgrammingChangesResponse : ResponseBase<ReportProgrammingChangesResponseBody>
    {
    }
}
