// Stands in for the app's backend's fault records of a job-card session (analyze/job-card-session/{id}/dtc-record/ and clear-record/): kept in the RecordStore.
using System.Text.Json.Nodes;
using System.Threading;
using Microsoft.AspNetCore.Routing;

namespace Backend.AppBackend
{
    public static class DtcRecordsApi
    {
        /// <summary>
        /// POST stores a record of the session (the faults read: {"dtc": […]}, or a clearing:
        /// {"session", "status"}) and answers it with its id; GET lists the session's records of that kind.
        /// </summary>
        public static void Map(IEndpointRouteBuilder api, RecordStore records)
        {
            var nextId = 0;
            foreach (var kind in new[] { "dtc-record", "clear-record" })
            {
                records.Map(api, kind, null, null, (body, session, number) =>
                {
                    body["id"] = Interlocked.Increment(ref nextId);
                    return body;
                });
            }
        }
    }
}
