// Stands in for the app's backend's live-parameter records of a job-card session (analyze/job-card-session/{id}/pid-snapshot-record/ and …/pid-live-record/): kept in the RecordStore.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Routing;

namespace Backend.AppBackend
{
    public static class PidRecordsApi
    {
        /// <summary>
        /// Maps POST (store one record of the session) and GET (the session's records, oldest
        /// first) for the snapshot records, body {"pid_snapshot": […]}, and the live recordings,
        /// body {"pid_live": […]}.
        /// </summary>
        public static void Map(IEndpointRouteBuilder api, RecordStore records)
        {
            MapRecords(api, records, "pid-snapshot-record", "pid_snapshot");
            MapRecords(api, records, "pid-live-record", "pid_live");
        }

        private static void MapRecords(IEndpointRouteBuilder api, RecordStore records, string path, string field)
        {
            records.Map(api, path, field, rows => rows is JsonArray, (body, session, number) => new JsonObject
            {
                ["id"] = number,
                ["job_card_session"] = session.Id,
                [field] = body[field].DeepClone()
            });
        }
    }
}
