// Stands in for the app's backend's flash records of a job-card session (analyze/job-card-session/{id}/flash-record/): kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Backend.AppBackend
{
    public static class FlashRecordsApi
    {
        private static readonly object NotFound = new { detail = "Not found." };

        /// <summary>
        /// Maps POST (store one flashing of the session: flash_duration, status, the software part
        /// numbers before and after, chassis_id, ecu, vehicle_model, sub_model, model_year) and GET
        /// (the session's records, oldest first).
        /// </summary>
        public static void Map(IEndpointRouteBuilder api, JobCardStore store)
        {
            var gate = new object();
            var records = new Dictionary<JobCardSession, List<JsonObject>>();
            const string route = "/analyze/job-card-session/{sessionId}/flash-record/";

            api.MapPost(route, (string sessionId, JsonObject body) =>
            {
                var session = store.ResolveSession(sessionId);
                if (session == null)
                {
                    return Results.Json(NotFound, statusCode: 404);
                }

                if (string.IsNullOrEmpty((string)body?["status"]))
                {
                    return Results.Json(new Dictionary<string, string[]> { ["status"] = new[] { "This field is required." } }, statusCode: 400);
                }

                JsonObject record;
                lock (gate)
                {
                    if (!records.TryGetValue(session, out var list))
                    {
                        records[session] = list = new List<JsonObject>();
                    }

                    record = body.DeepClone().AsObject();
                    record["id"] = list.Count + 1;
                    record["job_card_session"] = session.Id;
                    record["created"] = DateTime.UtcNow;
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
