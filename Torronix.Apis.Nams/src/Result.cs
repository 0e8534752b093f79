/*
 * Outcome block in replies: ChangesCommitted decides ReportParameterChanges' result, and Withdrawn
 * is nullable, so it can hold no value.
 */
using System.Collections.Generic;

namespace Torronix.Apis.Nams
{
    public class Result
    {
        public List<AdditionalInfo> AdditionalInfos { get; set; }
        public bool ChangesCommitted { get; set; }
        public string Message { get; set; }
        public int ReturnCode { get; set; }
        public ResultMessageSeverity Severity { get; set; }
        public bool? Withdrawn { get; set; }
    }
}
