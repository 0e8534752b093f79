// Stands in for the app's backend's battery-analyser records of a job-card session (analyze/…battery-analyzer…): kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;

namespace Backend.AppBackend
{
    /// <summary>One row of a battery-analyser record: a parameter, the value read and its status.</summary>
    public class AnalyzerRow
    {
        public string Parameter { get; set; }
        public string VehicleValue { get; set; }
        public string Status { get; set; }
    }

    /// <summary>
    /// Body of POST analyze/job-card-session/{id}/battery-analyzer-record/ (the app's
    /// BatteryAnalyzerPostModel), and one entry of analyze/battery-analyzer-data/ once stored.
    /// </summary>
    public class BatteryAnalyzerRecord
    {
        public string AnalyzerType { get; set; }
        public DateTime Created { get; set; }
        public List<AnalyzerRow> BatteryAnalyzer { get; set; }
        public List<AnalyzerRow> Precondition { get; set; }
        public List<AnalyzerRow> PidInfo { get; set; }
    }

    public static class BatteryAnalyzerApi
    {
        private static readonly object NotFound = new { detail = "Not found." };

        public static void Map(IEndpointRouteBuilder api, JobCardStore store)
        {
            var gate = new object();
            var records = new Dictionary<JobCardSession, List<BatteryAnalyzerRecord>>();

            api.MapPost("/analyze/job-card-session/{sessionId}/battery-analyzer-record/", (string sessionId, BatteryAnalyzerRecord body) =>
            {
                var session = store.ResolveSession(sessionId);
                if (session == null)
                {
                    return Results.Json(NotFound, statusCode: 404);
                }

                if (string.IsNullOrEmpty(body.AnalyzerType))
                {
                    return Results.Json(new { analyzer_type = new[] { "This field is required." } }, statusCode: 400);
                }

                body.Created = DateTime.UtcNow;
                body.BatteryAnalyzer = body.BatteryAnalyzer ?? new List<AnalyzerRow>();
                body.Precondition = body.Precondition ?? new List<AnalyzerRow>();
                body.PidInfo = body.PidInfo ?? new List<AnalyzerRow>();
                lock (gate)
                {
                    if (!records.TryGetValue(session, out var list))
                    {
                        records[session] = list = new List<BatteryAnalyzerRecord>();
                    }

                    list.Add(body);
                }

                return Results.Json(body, statusCode: 201);
            });

            api.MapGet("/analyze/battery-analyzer-data/", ([FromQuery(Name = "session")] string sessionId) =>
            {
                var session = store.ResolveSession(sessionId);
                if (session == null)
                {
                    return Results.Json(NotFound, statusCode: 404);
                }

                lock (gate)
                {
                    var list = records.TryGetValue(session, out var stored) ? stored.OrderByDescending(r => r.Created).ToList() : new List<BatteryAnalyzerRecord>();
                    return Results.Json(JobCardApi.Page(list));
                }
            });
        }
    }
}
