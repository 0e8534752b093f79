/*
 * Parameter report reply; NamsClient returns true only when every entry committed changes.
 */
using System.Collections.Generic;

namespace Torronix.Apis.Nams.ReportParameterChanges
{
    internal class ReportParameterChangesResponse
    {
        public Header Header { get; set; }
        public List<ParameterReportResponse> ReportParameterResponse { get; set; }
    }
}
