// Stands in for the maker's product history service (map/producthistory/api/Report/…) and its common session service (common-session/provider) that the fault reports go to.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Backend.Gateway
{
    public static class ProductHistoryApi
    {
        private static readonly string[] Reports = { "ParameterProgramming", "SoftwareDownload", "Routine", "Finalize" };

        public static void Map(IEndpointRouteBuilder gateway, IEndpointRouteBuilder signedIn, GatewayData data)
        {
            // Opens a session for a known product; the answer's sessionId is what every later report names.
            gateway.MapPost("/producthistory/api/Report/Initialize", async (HttpRequest request) =>
            {
                var message = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync());
                var product = data.FindProduct(message?["productId"]);
                if (product == null)
                {
                    return Problem("The product of the session is not known.");
                }

                var sessionId = Guid.NewGuid().ToString();
                data.HistorySessions[sessionId] = new JsonObject
                {
                    ["reference"] = GatewayData.ChassisReference(product),
                    ["open"] = true,
                    ["product"] = message["data"]?["product"]?.DeepClone(),
                    ["reports"] = new JsonArray()
                };
                return JsonText.Result(new JsonObject { ["sessionId"] = sessionId });
            });

            // Each report is kept in its open session; Finalize closes the session.
            gateway.MapPost("/producthistory/api/Report/{report}", async (string report, HttpRequest request) =>
            {
                if (Array.IndexOf(Reports, report) < 0)
                {
                    return Results.NotFound();
                }

                var message = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync());
                var product = data.FindProduct(message?["productId"]);
                var sessionId = (string)message?["sessionId"] ?? string.Empty;
                if (!data.HistorySessions.TryGetValue(sessionId, out var session) || product == null || (string)session["reference"] != GatewayData.ChassisReference(product))
                {
                    return Problem($"There is no session {sessionId} for this product.");
                }

                lock (session)
                {
                    if (!(bool)session["open"])
                    {
                        return Problem($"Session {sessionId} is finalized.");
                    }

                    var entry = message[char.ToLowerInvariant(report[0]) + report.Substring(1)]?.DeepClone() ?? new JsonObject();
                    session["reports"].AsArray().Add(new JsonObject { ["kind"] = report, ["received"] = DateTime.UtcNow.ToString("O"), ["report"] = entry });
                    session["open"] = report != "Finalize";
                    return JsonText.Result(new JsonObject { ["sessionId"] = sessionId, ["reports"] = session["reports"].AsArray().Count });
                }
            });

            // Fault readouts and clears: the headers name subject and chassis, the body carries the report as base64 JSON.
            signedIn.MapPost("/common-session/provider", async (HttpRequest request) =>
            {
                string subject = request.Headers["x-gdsp-cds-subject"], reference = request.Headers["x-gdsp-cds-reference"];
                if ((subject != "readout" && subject != "clear") || string.IsNullOrWhiteSpace(reference) || request.Headers["x-gdsp-cds-topic"] != "CSDK")
                {
                    return Problem("x-gdsp-cds-topic, -subject (readout or clear) and -reference are required.");
                }

                JsonNode payload;
                try
                {
                    var body = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync());
                    payload = JsonNode.Parse(Encoding.UTF8.GetString(Convert.FromBase64String((string)body?["payload"] ?? string.Empty)));
                }
                catch (Exception e) when (e is FormatException || e is JsonException)
                {
                    return Problem("The payload must be base64 of a JSON report.");
                }

                var report = new JsonObject
                {
                    ["subject"] = subject,
                    ["transaction_id"] = (string)request.Headers["x-gdsp-cds-transaction-id"],
                    ["received"] = DateTime.UtcNow.ToString("O"),
                    ["payload"] = payload
                };
                var reports = data.FaultReports.GetOrAdd(reference, _ => new List<JsonObject>());
                lock (reports)
                {
                    reports.Add(report);
                    return JsonText.Result(new JsonObject { ["reference"] = reference, ["reports"] = reports.Count }, StatusCodes.Status201Created);
                }
            });
        }

        private static IResult Problem(string message)
        {
            return JsonText.Result(new JsonObject { ["message"] = message }, StatusCodes.Status400BadRequest);
        }
    }
}
