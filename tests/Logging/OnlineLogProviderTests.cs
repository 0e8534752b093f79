/*
 * Drives the online log provider against local HTTP servers and checks what it uploads: which
 * lines go out at once and which wait for a flush, the shape of each body, retries against a
 * failing server, and the final upload when the provider is stopped by cancellation or by
 * disposal. Each test builds a provider, gives it a ping-access gateway pointed at its server
 * through ServicesGatewayFactory, writes lines, then polls the server's recorded requests with
 * WaitFor before asserting. Tests that pass a token cancel it only after the uploads they wait on
 * have arrived.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeldaRen.Tests.Helpers;
using BeldaRen.Tests.Scheduler;
using Newtonsoft.Json.Linq;
using Torronix.Apis.Configuration;
using Torronix.Apis.Logging;
using Torronix.Apis.Logging.OnlineLogProvider;
using Torronix.Apis.ServicesGateway.Factory;
using Xunit;

namespace BeldaRen.Tests.Logging
{
    public class OnlineLogProviderTests
    {
        /// <summary>
        /// Polls the condition every 25 ms, at most 200 times (about 5 seconds), and returns
        /// quietly on timeout, so the assertions that follow are what fail if the condition never
        /// became true.
        /// </summary>
        private static async Task WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 200 && !condition(); i++)
            {
                await Task.Delay(25);
            }
        }

        [Fact]
        public async Task LinesAtOrAboveTheSeverityAreUploadedAndLowerOnesOnlyWhenFlushed()
        {
            // Answers every request with status 200 and an empty JSON object, so each upload
            // counts as a success.
            using var server = new LocalHttpServer(r => (200, "{}"));
            using var cancel = new CancellationTokenSource();
            // With Warn as the severity, the Info line written below is held back and only the
            // Error line is uploaded straight away.
            var provider = new OnlineLoggerProvider(Severity.Warn, new TestDeviceIdReader(), new CircularBuffer(10), 20, cancel.Token);
            provider.SetPingAccessGateway(new ServicesGatewayFactory(new TestAuthentication(), new TestLog(), new PingAccessConfig(server.BaseUrl, null)).CreatePingAccessGateway());

            provider.Write("voltage low", Severity.Info);
            provider.Write("dongle lost", Severity.Error);
            // Only the Error line's upload is awaited here, so the flush below is what produces
            // the second request.
            await WaitFor(() => server.Requests.Count == 1);
            await provider.FlushMessagesOfLowSeverity();
            cancel.Cancel();

            var uploads = server.Requests.ToArray();
            Assert.Equal(2, uploads.Length);
            Assert.All(uploads, r => Assert.Equal("/map/logs/", r.Path));
            // An immediate upload is an object carrying the lines under Logs and the device id
            // from TestDeviceIdReader, while the flushed upload at index 1 is parsed as a bare
            // JSON array of lines.
            var first = JObject.Parse(uploads[0].Body);
            Assert.Equal(new[] { "dongle lost" }, first["Logs"].Values<string>());
            Assert.Equal("device-1", (string)first["DeviceId"]);
            Assert.Equal(new[] { "voltage low" }, JArray.Parse(uploads[1].Body).Values<string>());
        }

        [Fact]
        public async Task UploadedLinesReachTheGatewayStandIn()
        {
            using var backend = new ProductProgrammingTests.Backend();
            using var cancel = new CancellationTokenSource();
            var provider = new OnlineLoggerProvider(Severity.Info, new TestDeviceIdReader(), 20, cancel.Token);
            provider.SetPingAccessGateway(new ServicesGatewayFactory(new ProductProgrammingTests.SignedIn(backend.Token), new TestLog(), new PingAccessConfig(backend.BaseUrl, null)).CreatePingAccessGateway());

            provider.Write("dongle lost", Severity.Error);
            // The backend writes each received line to its output with the device id in front, and
            // that text is what is polled for here.
            await WaitFor(() => backend.Output.Contains("Online log of device device-1: dongle lost"));
            cancel.Cancel();

            Assert.Contains("Online log of device device-1: dongle lost", backend.Output);
        }

        [Fact]
        public async Task AFailedUploadIsTriedFourTimesWithANoteOfEachRetry()
        {
            // Every request fails with status 500, so the provider keeps retrying the same batch.
            using var server = new LocalHttpServer(r => (500, "down"));
            using var cancel = new CancellationTokenSource();
            var provider = new OnlineLoggerProvider(Severity.Info, new TestDeviceIdReader(), 20, cancel.Token);
            provider.SetPingAccessGateway(new ServicesGatewayFactory(new TestAuthentication(), new TestLog(), new PingAccessConfig(server.BaseUrl, null)).CreatePingAccessGateway());

            provider.Write("dongle lost", Severity.Error);
            // Cancelling right after the fourth request ends the test's interest in further
            // attempts; nothing here checks what a fifth would carry.
            await WaitFor(() => server.Requests.Count == 4);
            cancel.Cancel();

            // By the fourth upload the batch holds four lines: the original line first and, last,
            // the note written for attempt 4.
            var last = JObject.Parse(server.Requests.ElementAt(3).Body)["Logs"].Values<string>().ToArray();
            Assert.Equal(4, last.Length);
            Assert.Equal("dongle lost", last[0]);
            Assert.Contains("Attempt 4 in progress", last[3]);
        }

        [Fact]
        public async Task QueuedLinesAreUploadedOnceWhenTheProviderStops()
        {
            using var server = new LocalHttpServer(r => (200, "{}"));
            var factory = new ServicesGatewayFactory(new TestAuthentication(), new TestLog(), new PingAccessConfig(server.BaseUrl, null));
            using var cancel = new CancellationTokenSource();
            // One provider is stopped through its token and the other, built without a token,
            // through Dispose; both upload to the same server.
            var cancelled = new OnlineLoggerProvider(Severity.Info, new TestDeviceIdReader(), 500, cancel.Token);
            var disposed = new OnlineLoggerProvider(Severity.Info, new TestDeviceIdReader(), 500);
            cancelled.SetPingAccessGateway(factory.CreatePingAccessGateway());
            disposed.SetPingAccessGateway(factory.CreatePingAccessGateway());
            await Task.Delay(100);

            cancelled.Write("dongle lost", Severity.Error);
            disposed.Write("ignition off", Severity.Error);
            cancel.Cancel();
            disposed.Dispose();
            // After both uploads arrive, the extra second lets any repeated upload reach the
            // server before the lines are counted.
            await WaitFor(() => server.Requests.Count == 2);
            await Task.Delay(1000);

            // The lines are sorted because the two providers' uploads may arrive in either order;
            // an exact two-line match shows that each queued line went out once.
            var lines = server.Requests.SelectMany(r => JObject.Parse(r.Body)["Logs"].Values<string>()).OrderBy(l => l);
            Assert.Equal(new[] { "dongle lost", "ignition off" }, lines);
        }
    }
}
