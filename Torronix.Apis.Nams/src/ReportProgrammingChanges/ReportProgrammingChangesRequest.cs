/*
 * Carries a device's report on a programming job for a vehicle product: the overall status and the
 * nodes it reports on.
 */
using Torronix.Apis.Domain.Products;
using System.Collections.Generic;

namespace Torronix.Apis.Nams.ReportProgrammingChanges
{
    public class ReportProgrammingChangesRequest : NamsRequest
    {
        public ProgrammingStatus Status { get; set; }
        public Product Product { get; set; }
        public List<Node> ReportedNodes { get; set; }

        /// <summary>
        /// Both identifiers go straight to the base request, so this report is tied to a specific
        /// job.
        /// </summary>
        public ReportProgrammingChangesRequest(string deviceId, string jobId) : base(deviceId, jobId)
        {
        }
    }
}
