/*
 * Outcome of a programming job, sent by ReportProgrammingChanges, whose JobId becomes the
 * request's job id.
 */
using System.Collections.Generic;
using System.Linq;

namespace Torronix.Apis.Nams.ReportProgrammingChanges
{
    public class ProgrammingStatus
    {
        public bool Success { get; set; }
        public string JobId { get; set; }
        public IEnumerable<ProgrammingErrorReport> Errors { get; set; }

        /// <summary>
        /// Starts with an empty error list, so Errors is not null for ToString.
        /// </summary>
        public ProgrammingStatus(bool success, string jobId)
            : this(success, jobId, new List<ProgrammingErrorReport>())
        {
        }

        public ProgrammingStatus(bool success, string jobId, IEnumerable<ProgrammingErrorReport> errors)
        {
            Success = success;
            JobId = jobId;
            Errors = errors;
        }

        public override string ToString()
        {
            // Error texts are joined with no separator, each already in parentheses; Errors must
            // not be null here, or string.Join throws.
            return string.Format("Programming operation: jobId={0}, success={1}, errors={2}", JobId, Success,
                string.Join("", Errors));
        }
    }
}
