/*
 * Body with a list of parameter report responses alongside the inherited Result.
 */
using System.Collections.Generic;

namespace Torronix.GDSP.NAMS.Contract.ReportParameterChanges
{
    public class ReportParameterChangesResponseBody : ResponseBodyBase
    {
        public List<ParameterReportResponse> ReportParameterResponse { get; set; }
    }
}
