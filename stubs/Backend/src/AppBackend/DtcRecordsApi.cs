// Stands in for the app's backend's fault records of a job-card session (analyze/job-card-session/{id}/dtc-record/ and clear-record/): kept in memory.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Backend.AppBackend
{
    public static class DtcRecordsApi
    {
        private static readonly object NotFound = new { detail = "Not found." };

        /// <summary>
        /// POST stores a record of the session (the faults read: {"dtc": […]}, or a clearing:
        /// {"session", "status"}) and answers it with its id; GET lists the session's records of that kind.
        /// </summary>
        public static void Map(IEndpointRouteBuilder api, JobCardStore store)
        {
            var gate = new object();
            var records = new Dictionary<(JobCardSession, string), List<JsonObject>>();
            var nextId = 0;

            foreach (var kind in new[] { "dtc-record", "clear-record" })
            {
                var path = "/analyze/job-card-session/{sessionId}/" + kind + "/";
                api.MapPost(path, (string sessionId, JsonObject body) =>
                {
                    var session = store.ResolveSession(sessionId);
                    if (session == null)
                    {
                        return Results.Json(NotFound, statusCode: 404);
                    }

                    lock (gate)
                    {
                        body["id"] = ++nextId;
                        body["created"] = DateTime.UtcNow;
                        if (!records.TryGetValue((session, kind), out var list))
                        {
                            records[(session, kind)] = list = new List<JsonObject>();
                        }

                        list.Add(body);
                        return JsonText.Result(body, StatusCodes.Status201Created);
                    }
                });

                api.MapGet(path, (string sessionId) =>
                {
                    var session = store.ResolveSession(sessionId);
                    if (session == null)
                    {
                        return Results.Json(NotFound, statusCode: 404);
                    }

                    lock (gate)
                    {
                        var list = records.TryGetValue((session, kind), out var stored) ? stored : new List<JsonObject>();
                        return Results.Json(JobCardApi.Page(list));
                    }
                });
            }
        }
    }
}
