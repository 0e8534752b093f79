// Stands in for the app's backend's live-parameter records of a job-card session (analyze/job-card-session/{id}/pid-snapshot-record/ and …/pid-live-record/): kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Backend.AppBackend
{
    public static class PidRecordsApi
    {
        private static readonly object NotFound = new { detail = "Not found." };

        /// <summary>
        /// Maps POST (store one record of the session) and GET (the session's records, oldest
        /// first) for the snapshot records, body {"pid_snapshot": […]}, and the live recordings,
        /// body {"pid_live": […]}.
        /// </summary>
        public static void Map(IEndpointRouteBuilder api, JobCardStore store)
        {
            MapRecords(api, store, "pid-snapshot-record", "pid_snapshot");
            MapRecords(api, store, "pid-live-record", "pid_live");
        }

        private static void MapRecords(IEndpointRouteBuilder api, JobCardStore store, string path, string field)
        {
            var gate = new object();
            var records = new Dictionary<JobCardSession, List<JsonObject>>();
            var route = "/analyze/job-card-session/{sessionId}/" + path + "/";

            api.MapPost(route, (string sessionId, JsonObject body) =>
            {
                var session = store.ResolveSession(sessionId);
                if (session == null)
                {
                    return Results.Json(NotFound, statusCode: 404);
                }

                if (!(body?[field] is JsonArray rows))
                {
                    return Results.Json(new Dictionary<string, string[]> { [field] = new[] { "This field is required." } }, statusCode: 400);
                }

                JsonObject record;
                lock (gate)
                {
                    if (!records.TryGetValue(session, out var list))
                    {
                        records[session] = list = new List<JsonObject>();
                    }

                    record = new JsonObject
                    {
                        ["id"] = list.Count + 1,
                        ["job_card_session"] = session.Id,
                        ["created"] = DateTime.UtcNow,
                        [field] = rows.DeepClone()
                    };
                    list.Add(record);
                }

                return JsonText.Result(record, 201);
            });

            api.MapGet(route, (string sessionId) =>
            {
                var session = store.ResolveSession(sessionId);
                if (session == null)
                {
                    return Results.Json(NotFound, statusCode: 404);
                }

                lock (gate)
                {
                    var results = new JsonArray((records.TryGetValue(session, out var list) ? list : new List<JsonObject>()).Select(r => r.DeepClone()).ToArray());
                    return JsonText.Result(new JsonObject { ["count"] = results.Count, ["next"] = null, ["previous"] = null, ["results"] = results });
                }
            });
        }
    }
}
