// Stands in for the servers that BeldaRen and its libraries call: the app's backend, the job-card check hosts, the maker's sign-in service and gateway.
using System;
using System.IO;
using System.Text.Json;
using Backend.AppBackend;
using Backend.Gateway;
using Backend.JobCardCheck;
using Backend.SignIn;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Backend
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);

            // --urls or ASPNETCORE_URLS choose the address; otherwise BACKEND_PORT (default 5080) on 127.0.0.1.
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                var port = Environment.GetEnvironmentVariable("BACKEND_PORT") ?? "5080";
                builder.WebHost.UseUrls("http://127.0.0.1:" + port);
            }

            builder.Logging.ClearProviders();
            builder.Logging.AddSimpleConsole(options => options.SingleLine = true);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Logging.AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
            builder.Logging.AddFilter("Microsoft.AspNetCore.Hosting.Diagnostics", LogLevel.Information);

            builder.Services.ConfigureHttpJsonOptions(options =>
            {
                options.SerializerOptions.PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower;
            });

            var data = ReferenceData.Load(Path.Combine(AppContext.BaseDirectory, "Data"));
            var tokens = new Tokens();
            var jobCards = new JobCardStore(data);

            var app = builder.Build();

            var api = app.MapGroup("/api/v1");
            AccountsApi.Map(api, data, tokens);
            var signedIn = api.MapGroup("").AddEndpointFilter(async (context, next) =>
            {
                var userId = tokens.BackendUserId(context.HttpContext.Request.Headers.Authorization.ToString());
                if (userId == null)
                {
                    context.HttpContext.Response.Headers.WWWAuthenticate = "JWT realm=\"api\"";
                    return Results.Json(new { detail = "Authentication credentials were not provided or are not valid." }, statusCode: StatusCodes.Status401Unauthorized);
                }

                context.HttpContext.Items[Tokens.UserIdItem] = userId.Value;
                return await next(context);
            });
            JobCardApi.Map(signedIn, jobCards);
            DatasetsApi.Map(signedIn, data);
            BatteryAnalyzerApi.Map(signedIn, jobCards);
            var records = new RecordStore(jobCards);
            DtcRecordsApi.Map(signedIn, records);
            LogFilesApi.Map(signedIn, app, new LogFileStore());
            PidRecordsApi.Map(signedIn, records);
            FlashRecordsApi.Map(signedIn, records);
            RemoteApi.Map(signedIn, app, data, jobCards);

            JobCardCheckApi.Map(app, data);
            GdProxyApi.Map(app);
            SignInApi.Map(app, data, tokens);
            GatewayApi.Map(app, tokens);

            app.Run();
        }
    }
}
