// Stands in for the remote help the app asks for: the uptime centre's diagnostic service (cases with the vehicle's faults) and the app's backend's online experts and remote sessions of a job-card session; kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Backend.AppBackend
{
    public static class RemoteApi
    {
        private static readonly object NotFound = new { detail = "Not found." };

        /// <summary>
        /// Maps POST diagnosticservice (a case per request, answered with its case id) on the
        /// diagnostics host, and under the signed-in API the online experts (the users whose role
        /// is expert) and the remote session of a job-card session: one per session, a second
        /// request is refused with the id of the first, which PUT then updates.
        /// </summary>
        public static void Map(IEndpointRouteBuilder api, IEndpointRouteBuilder app, ReferenceData data, JobCardStore store)
        {
            var gate = new object();
            var cases = new List<JsonObject>();
            var remoteSessions = new Dictionary<JobCardSession, JsonObject>();

            app.MapPost("/diagnosticservice", (JsonObject body) =>
            {
                lock (gate)
                {
                    var caseId = "RD" + (cases.Count + 1).ToString("D6");
                    cases.Add(new JsonObject { ["CaseId"] = caseId, ["Created"] = DateTime.UtcNow, ["Request"] = body?.DeepClone() });
                    return JsonText.Result(new JsonObject { ["Status"] = "Success", ["CaseId"] = caseId });
                }
            });

            api.MapGet("/user/online-expert-users/", () =>
            {
                var experts = data.Users.OfType<JsonObject>().Where(u => (string)u["role"] == "expert").Select(u => (JsonNode)new JsonObject
                {
                    ["id"] = (int)u["id"],
                    ["first_name"] = (string)u["first_name"],
                    ["mobile"] = (string)u["mobile"],
                    ["workshop"] = u["workshop_id"].ToString(),
                    ["status"] = "Free",
                    ["status_color"] = "#008000"
                }).ToArray();
                return JsonText.Result(new JsonObject { ["count"] = experts.Length, ["next"] = null, ["previous"] = null, ["results"] = new JsonArray(experts) });
            });

            api.MapPost("/analyze/job-card-session/{sessionId}/remote-session/", (string sessionId, JsonObject body) =>
            {
                var session = store.ResolveSession(sessionId);
                if (session == null)
                {
                    return Results.Json(NotFound, statusCode: 404);
                }

                var expert = body?["expert_user"]?.ToString();
                if (!data.Users.OfType<JsonObject>().Any(u => (string)u["role"] == "expert" && u["id"].ToString() == expert))
                {
                    return Results.Json(new Dictionary<string, string[]> { ["expert_user"] = new[] { "Invalid pk \"" + expert + "\" - object does not exist." } }, statusCode: 400);
                }

                lock (gate)
                {
                    if (remoteSessions.TryGetValue(session, out var existing))
                    {
                        return JsonText.Result(new JsonObject
                        {
                            ["non_field_errors"] = new JsonArray(new JsonObject
                            {
                                ["remote_session_id"] = (string)existing["id"],
                                ["error"] = "A remote session of this job card session exists."
                            })
                        }, 400);
                    }

                    var record = Fields(body);
                    record["id"] = Guid.NewGuid().ToString();
                    record["job_card_session"] = session.Id;
                    record["created"] = DateTime.UtcNow;
                    remoteSessions[session] = record;
                    session.JobCardRemoteSession = record.DeepClone();
                    return JsonText.Result(record, 201);
                }
            });

            api.MapPut("/analyze/job-card-session/{sessionId}/remote-session/{remoteSessionId}/", (string sessionId, string remoteSessionId, JsonObject body) =>
            {
                var session = store.ResolveSession(sessionId);
                lock (gate)
                {
                    if (session == null || !remoteSessions.TryGetValue(session, out var record) || (string)record["id"] != remoteSessionId)
                    {
                        return Results.Json(NotFound, statusCode: 404);
                    }

                    foreach (var field in Fields(body))
                    {
                        record[field.Key] = field.Value?.DeepClone();
                    }

                    record["modified"] = DateTime.UtcNow;
                    session.JobCardRemoteSession = record.DeepClone();
                    return JsonText.Result(record);
                }
            });
        }

        /// <summary>The fields of a remote session request (the app's RemoteJobCardModel) that the record keeps.</summary>
        private static JsonObject Fields(JsonObject body)
        {
            var fields = new JsonObject();
            foreach (var name in new[] { "expert_user", "remote_session_status", "status", "request_status" })
            {
                fields[name] = body?[name]?.DeepClone();
            }

            return fields;
        }
    }
}
