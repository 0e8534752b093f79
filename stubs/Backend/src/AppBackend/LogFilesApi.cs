// Stands in for the app's backend's log upload (logfiles/logfiles-create/): the uploaded files are kept in memory and served back by their address.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Backend.AppBackend
{
    public class LogFile
    {
        public string LogFileId { get; set; }
        public string UserMId { get; set; }
        public int UserId { get; set; }
        public int Workshop { get; set; }
        public string Date { get; set; }
        public string Time { get; set; }
        public string IsActive { get; set; }
        public string LogfileFile { get; set; }
    }

    public class LogFileStore
    {
        private readonly ConcurrentDictionary<string, (LogFile Record, string Name, byte[] Content)> files = new ConcurrentDictionary<string, (LogFile, string, byte[])>();
        private int number;

        public string Add(LogFile record, string name, byte[] content)
        {
            var id = $"LOG{Interlocked.Increment(ref number):D6}";
            record.LogFileId = id;
            files[id] = (record, name, content);
            return id;
        }

        public (LogFile Record, string Name, byte[] Content)? Find(string id)
        {
            return files.TryGetValue(id, out var file) ? file : null;
        }
    }

    public static class LogFilesApi
    {
        public static void Map(IEndpointRouteBuilder api, IEndpointRouteBuilder site, LogFileStore store)
        {
            api.MapPost("/logfiles/logfiles-create/", async (HttpRequest request) =>
            {
                if (!request.HasFormContentType)
                {
                    return Results.Json(new { detail = "Unsupported media type in request." }, statusCode: 415);
                }

                var form = await request.ReadFormAsync();
                var file = form.Files["logfile_file"];
                if (file == null)
                {
                    return Results.Json(new { logfile_file = new[] { "No file was submitted." } }, statusCode: 400);
                }

                int.TryParse(form["user_id"], out var userId);
                int.TryParse(form["workshop"], out var workshop);
                var content = new MemoryStream();
                await file.CopyToAsync(content);
                var name = Path.GetFileName(file.FileName.Replace('\\', '/'));
                var record = new LogFile
                {
                    UserMId = form["user_m_id"],
                    UserId = userId,
                    Workshop = workshop,
                    Date = form["date"],
                    Time = form["time"],
                    IsActive = "true"
                };
                var id = store.Add(record, name, content.ToArray());
                record.LogfileFile = $"{request.Scheme}://{request.Host}/media/logfiles/{id}/{Uri.EscapeDataString(name)}";
                return Results.Json(record, statusCode: 201);
            });

            site.MapGet("/media/logfiles/{id}/{name}", (string id, string name) =>
            {
                var file = store.Find(id);
                return file == null || file.Value.Name != name
                    ? Results.NotFound()
                    : Results.File(file.Value.Content, "text/plain", file.Value.Name);
            });
        }
    }
}
