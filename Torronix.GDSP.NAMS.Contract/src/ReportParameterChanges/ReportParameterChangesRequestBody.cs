/*
 * Body carrying a list of parameter reports, with no validation attribute on the list.
 */
using System.Collections.Generic;

namespace Torronix.GDSP.NAMS.Contract.ReportParameterChanges
{
    public class ReportParameterChangesRequestBody : RequestBodyBase
    {
        public List<ParameterReport> Reports { get; set; }
    }
}
