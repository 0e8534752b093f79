/*
 * Body with no members of its own, so only the inherited Result is returned.
 */
namespace Torronix.GDSP.NAMS.Contract.ReportProgrammingChanges
{
    public class ReportProgrammingChangesResponseBody : ResponseBodyBase
    {
    }
}
