// Stands in for the app's backend's job-card calls (analyze/…): job cards and their sessions, kept in JobCardStore.
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;

namespace Backend.AppBackend
{
    /// <summary>Body of POST analyze/job-card/ (the app's SendJobcardData).</summary>
    public class NewJobCard
    {
        public string ChasisId { get; set; }
        public string Complaints { get; set; }
        public string EngineNo { get; set; }
        public string KmCovered { get; set; }
        public string VehicleModelId { get; set; }
        public string Model { get; set; }
        public string Status { get; set; }
        public string JobCardName { get; set; }
        public string VehicleSegment { get; set; }
        public string JobCardStatus { get; set; }
        public string DeviceMacId { get; set; }
        public string FertCode { get; set; }
        public string RegistrationNo { get; set; }
        public string SessionType { get; set; }
        public string Source { get; set; }
        public string BatteryName { get; set; }
        public string BatteryPosition { get; set; }
        public string BatteryStandard { get; set; }
        public string BatteryType { get; set; }
        public string BatteryVoltage { get; set; }
        public string RatedValue { get; set; }
        public string IsBatteryAnalyzer { get; set; }
    }

    /// <summary>Body of POST analyze/job-card/{id}/job-card-session/ (the app's PostJobCardSession).</summary>
    public class NewJobCardSession
    {
        public string DeviceMacId { get; set; }
        public string SessionType { get; set; }
        public string Source { get; set; }
        public string Status { get; set; }
        public string VehicleModelId { get; set; }
        public string BatteryName { get; set; }
        public string BatteryPosition { get; set; }
        public string BatteryStandard { get; set; }
        public string BatteryType { get; set; }
        public string BatteryVoltage { get; set; }
        public string RatedValue { get; set; }
        public string IsBatteryAnalyzer { get; set; }
    }

    /// <summary>Body of PUT analyze/job-card-session/{id}/close-session/.</summary>
    public class SessionStatus
    {
        public string Status { get; set; }
    }

    public static class JobCardApi
    {
        private static readonly object NotFound = new { detail = "Not found." };

        public static void Map(IEndpointRouteBuilder api, JobCardStore store)
        {
            api.MapGet("/analyze/new/my-job-card/", (HttpContext http) =>
                Results.Json(store.OpenSessionsOf(UserId(http))));

            api.MapGet("/analyze/job-card/", ([FromQuery(Name = "job_card_name")] string jobCardName) =>
                Results.Json(Page(store.JobCardsNamed(jobCardName))));

            api.MapPost("/analyze/job-card/", (HttpContext http, NewJobCard body) => CreateJobCard(http, body, store));

            api.MapGet("/analyze/job-card/{id}/job-card-session/", (string id) =>
            {
                var jobCard = store.FindJobCard(id);
                return jobCard == null ? Results.Json(NotFound, statusCode: 404) : Results.Json(Page(store.SessionsOf(jobCard)));
            });

            api.MapPost("/analyze/job-card/{id}/job-card-session/", (HttpContext http, string id, NewJobCardSession body) =>
            {
                var jobCard = store.FindJobCard(id);
                if (jobCard == null)
                {
                    return Results.Json(NotFound, statusCode: 404);
                }

                var session = store.AddSession(jobCard, new JobCardSession
                {
                    Status = Or(body.Status, "new"),
                    Source = Or(body.Source, "gen"),
                    SessionType = Or(body.SessionType, "regular"),
                    User = UserId(http),
                    Device = body.DeviceMacId,
                    BatteryName = body.BatteryName,
                    BatteryVoltage = body.BatteryVoltage,
                    BatteryPosition = body.BatteryPosition,
                    BatteryType = body.BatteryType,
                    BatteryStandard = body.BatteryStandard,
                    RatedValue = body.RatedValue,
                    IsBatteryAnalyzer = Or(body.IsBatteryAnalyzer, "INACTIVE")
                }, body.VehicleModelId);
                return Results.Json(session, statusCode: 201);
            });

            api.MapPut("/analyze/job-card-session/{sessionId}/close-session/", (string sessionId, SessionStatus body) =>
            {
                var session = store.ResolveSession(sessionId);
                if (session == null)
                {
                    return Results.Json(NotFound, statusCode: 404);
                }

                if (string.IsNullOrEmpty(body.Status))
                {
                    return Results.Json(new { status = new[] { "This field is required." } }, statusCode: 400);
                }

                store.Close(session, body.Status);
                return Results.Json(new { id = session.Id, session_id = session.SessionId, status = session.Status, end_date = session.EndDate });
            });
        }

        private static IResult CreateJobCard(HttpContext http, NewJobCard body, JobCardStore store)
        {
            var errors = new Dictionary<string, string[]>();
            if (string.IsNullOrWhiteSpace(body.JobCardName))
            {
                errors["job_card_name"] = new[] { "This field may not be blank." };
            }

            if (!int.TryParse(body.KmCovered, out var kmCovered))
            {
                errors["km_covered"] = new[] { "A valid integer is required." };
            }

            var vehicleModel = store.VehicleModelOf(body.VehicleModelId, out var modelName);
            if (vehicleModel == null)
            {
                errors["vehicle_model_id"] = new[] { $"Invalid pk \"{body.VehicleModelId}\" - object does not exist." };
            }

            if (errors.Count > 0)
            {
                return Results.Json(errors, statusCode: 400);
            }

            var jobCard = new JobCard
            {
                JobCardName = body.JobCardName,
                Status = Or(body.JobCardStatus, "new"),
                FertCode = body.FertCode,
                VehicleSegment = body.VehicleSegment,
                VehicleModel = modelName,
                VehicleModelId = body.VehicleModelId,
                ChasisId = body.ChasisId,
                EngineNo = body.EngineNo,
                RegistrationNo = body.RegistrationNo,
                KmCovered = kmCovered,
                Complaints = body.Complaints,
                CreatedBy = UserId(http)
            };
            if (!store.TryAddJobCard(jobCard))
            {
                return Results.Json(new { job_card_name = new[] { "job card with this job card name already exists." } }, statusCode: 400);
            }

            var session = store.AddSession(jobCard, new JobCardSession
            {
                Status = Or(body.Status, "new"),
                Source = Or(body.Source, "gen"),
                SessionType = Or(body.SessionType, "regular"),
                User = jobCard.CreatedBy,
                Device = body.DeviceMacId,
                BatteryName = body.BatteryName,
                BatteryVoltage = body.BatteryVoltage,
                BatteryPosition = body.BatteryPosition,
                BatteryType = body.BatteryType,
                BatteryStandard = body.BatteryStandard,
                RatedValue = body.RatedValue,
                IsBatteryAnalyzer = Or(body.IsBatteryAnalyzer, "INACTIVE")
            }, body.VehicleModelId);
            return Results.Json(JobCardStore.WithSessions(jobCard, new List<JobCardSession> { session }), statusCode: 201);
        }

        /// <summary>A list answer in the backend's paged form.</summary>
        public static object Page<T>(List<T> results)
        {
            return new { count = results.Count, next = (string)null, previous = (string)null, results };
        }

        public static int UserId(HttpContext http)
        {
            return (int)http.Items[Tokens.UserIdItem];
        }

        private static string Or(string value, string fallback)
        {
            return string.IsNullOrEmpty(value) ? fallback : value;
        }
    }
}
