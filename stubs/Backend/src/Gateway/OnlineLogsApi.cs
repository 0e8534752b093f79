// Stands in for the maker's online log service behind the gateway (map/logs/) that Torronix.Apis.Logging.OnlineLogProvider's OnlineLoggerProvider uploads to: each line taken is kept in the server's log, with the device it came from.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Backend.Gateway
{
    public static class OnlineLogsApi
    {
        private static readonly object Sync = new object();

        /// <summary>Takes {"Logs": [lines], "DeviceId": id}, or a bare array of lines (a flush of low-severity lines, sent without a device).</summary>
        public static void Map(IEndpointRouteBuilder gateway)
        {
            gateway.MapPost("/logs/", async (HttpRequest request) =>
            {
                var upload = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync());
                var lines = (upload as JsonArray ?? upload?["Logs"] as JsonArray)?.Select(l => (string)l).ToList();
                if (lines == null)
                {
                    return Results.Json(new { message = "No log lines." }, statusCode: StatusCodes.Status400BadRequest);
                }

                var device = upload is JsonArray ? "-" : (string)upload["DeviceId"] ?? "-";
                lock (Sync)
                {
                    foreach (var line in lines)
                    {
                        Console.WriteLine($"Online log of device {device}: {line}");
                    }
                }

                return Results.Ok();
            });
        }
    }
}
