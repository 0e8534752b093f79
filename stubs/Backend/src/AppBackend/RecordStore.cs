// Stands in for the app's backend's records of a job-card session (faults read and cleared, flashings, live-parameter snapshots and recordings): kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Backend.AppBackend
{
    /// <summary>
    /// The records of each job-card session, one list per kind (the last part of its path), oldest first.
    /// </summary>
    public class RecordStore
    {
        private static readonly object NotFound = new { detail = "Not found." };

        private readonly object gate = new object();
        private readonly Dictionary<(JobCardSession, string), List<JsonObject>> records = new Dictionary<(JobCardSession, string), List<JsonObject>>();
        private readonly JobCardStore store;

        public RecordStore(JobCardStore store)
        {
            this.store = store;
        }

        /// <summary>
        /// Maps POST and GET of analyze/job-card-session/{sessionId}/{kind}/. POST answers 404 for an
        /// unknown session and 400 when the body's required field (if one is named) is not valid; else
        /// it stores and answers the record that <paramref name="record"/> makes of the body, the session
        /// and the record's number in its list. GET lists the session's records of that kind.
        /// </summary>
        public void Map(IEndpointRouteBuilder api, string kind, string required, Func<JsonNode, bool> valid, Func<JsonObject, JobCardSession, int, JsonObject> record)
        {
            var route = "/analyze/job-card-session/{sessionId}/" + kind + "/";
            api.MapPost(route, (string sessionId, JsonObject body) =>
            {
                var session = store.ResolveSession(sessionId);
                if (session == null)
                {
                    return Results.Json(NotFound, statusCode: 404);
                }

                if (required != null && !valid(body?[required]))
                {
                    return Results.Json(new Dictionary<string, string[]> { [required] = new[] { "This field is required." } }, statusCode: 400);
                }

                JsonObject stored;
                lock (gate)
                {
                    if (!records.TryGetValue((session, kind), out var list))
                    {
                        records[(session, kind)] = list = new List<JsonObject>();
                    }

                    stored = record(body, session, list.Count + 1);
                    stored["created"] = DateTime.UtcNow;
                    list.Add(stored);
                }

                return JsonText.Result(stored, StatusCodes.Status201Created);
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
                    return Results.Json(JobCardApi.Page(records.TryGetValue((session, kind), out var list) ? list.ToList() : new List<JsonObject>()));
                }
            });
        }
    }
}
