/*
 * Runs whole software-update flows and checks their outcome. Each test builds an engine UdsEcu
 * behind a FakeDongle and starts a local Backend process. Programming reads the product's nodes
 * with a ProductIdentifier and passes them to ProductProgrammingFactory. The test subscribes to
 * the programming observable before it calls ExecuteAsync, and reacts to the responses. On a
 * KeyCyclingResponse it swaps the software DID and calls Retry; on an error it cancels the flow or
 * records the failure. A TaskCompletionSource ends the wait: it holds null when the flow
 * completes, or the exception that ended it. The using blocks stop the backend and delete its data
 * folder after each test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BeldaRen.Tests.Helpers;
using Torronix.Apis.ClientServices.Factory;
using Torronix.Apis.Configuration;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ClientServices;
using Torronix.Apis.Fido;
using Torronix.Apis.Nams.GetAvailableCampaigns;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Factories;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Factories;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.OperationDefinitions;
using Torronix.Apis.ProductCommunication.Scheduler.Products;
using Torronix.Apis.Security;
using Torronix.Apis.Security.OAuth2;
using Torronix.Apis.Security.Users;
using Torronix.Apis.ServicesGateway.Factory;
using Xunit;

namespace BeldaRen.Tests.Scheduler
{
    /// <summary>
    /// Software update of one control unit from ProductProgrammingFactory down to the fake dongle; NAMS, Fido and
    /// the online storage's key calculation are the server stand-in (stubs/Backend) with its vehicle MDE12-061234.
    /// </summary>
    [Collection(FakeDongle.Collection)]
    public class ProductProgrammingTests
    {
        /// <summary>
        /// Upper bound for each wait on node reading and on a whole flow; WaitAsync then throws
        /// TimeoutException, so a stuck flow fails the test instead of hanging it.
        /// </summary>
        private static readonly TimeSpan Patience = TimeSpan.FromSeconds(90);

        /// <summary>The engine unit of MDE12-061234 as its node reader reads it: software 23001001 on hardware 22001001.</summary>
        private static FakeDongle Ems()
        {
            // Engine unit at address 0x00, answering reads of the DIDs filled in below.
            var ecu = new UdsEcu(0x00);
            ecu.Dids[0xF197] = new byte[] { 0x00, 0x01, 0x00, 0x01, 0x00, 0x00 };
            ecu.Dids[0xF190] = Encoding.ASCII.GetBytes("MC2BBHRC0LJ061234");
            // Built with Software so the tests can compare it with, or replace it by, another part
            // number in the same layout.
            ecu.Dids[0xF181] = Software("23001001");
            ecu.Dids[0xF191] = Encoding.ASCII.GetBytes("TEA2+").Concat(new byte[] { 1 }).Concat(Encoding.ASCII.GetBytes("22001001001")).ToArray();
            ecu.Dids[0xF18C] = Encoding.ASCII.GetBytes("0061234101");
            ecu.Dids[0x0100] = Encoding.ASCII.GetBytes("MDEMDE12061234");
            ecu.Dids[0xF184] = new byte[10];
            ecu.CheckRoutines.UnionWith(new ushort[] { 0xFF00, 0x0202, 0xFF01 });
            // The key of the server's key calculation: the seed XOR the unit's security constant 5A3C96E1.
            ecu.Key = (level, seed) => seed.Select((b, i) => (byte)(b ^ new byte[] { 0x5A, 0x3C, 0x96, 0xE1 }[i % 4])).ToArray();
            // The key lambda XORs seed byte i with constant byte i % 4 and ignores the level: seed
            // 01 02 03 04 05 gives 5B 3E 95 E5 5F, with the fifth byte reusing the first constant
            // byte.
            return new FakeDongle(ecu);
        }

        /// <summary>
        /// Prefixes bytes 1 and 5 and appends "001" to the part number: "23001001" becomes 1, 5
        /// followed by the 11 ASCII bytes of "23001001001", 13 bytes in all.
        /// </summary>
        private static byte[] Software(string partNumber) => new byte[] { 1, 5 }.Concat(Encoding.ASCII.GetBytes(partNumber + "001")).ToArray();

        [Fact]
        public async Task AnUpdateRunsThroughItsStatesToDone()
        {
            using (var truck = Ems())
            using (var backend = new Backend())
            {
                // Each progress state is kept once, in the order it first appears.
                var states = new List<ProgrammingState>();
                var programming = await Programming(backend, truck, new TestLog());
                var done = new TaskCompletionSource<Exception>();
                programming.Observable.Subscribe(
                    response =>
                    {
                        // The Contains check keeps repeated progress for the same state from
                        // adding duplicates.
                        if (response is ProgressResponse progress && !states.Contains(progress.State)) states.Add(progress.State);
                        if (response is KeyCyclingResponse)
                        {
                            // The unit starts the downloaded software when the key is turned.
                            truck.Uds.Dids[0xF181] = Software("23001002");
                            // The DID is rewritten before Retry, so any read after the retry sees
                            // the new software 23001002.
                            programming.Retry();
                        }

                        // TrySetResult keeps whichever outcome arrives first, so a later
                        // completion or error cannot overwrite this failure.
                        if (response is ActionErrorResponse) done.TrySetResult(new Exception("The flow stopped at " + states.LastOrDefault()));
                    },
                    e => done.TrySetResult(e),
                    () => done.TrySetResult(null));
                // Not awaited: the result arrives through the observable's completion or error
                // callbacks.
                programming.ExecuteAsync();

                // Null means onCompleted arrived before any ActionErrorResponse or onError.
                Assert.Null(await done.Task.WaitAsync(Patience));
                // Only these three states are filtered out and compared, so other states may
                // appear between them, but these three must come in this order.
                Assert.Equal(new[] { ProgrammingState.SoftwareDownload, ProgrammingState.ProgramNodes, ProgrammingState.ReportProgrammingChanges },
                    states.Where(s => s == ProgrammingState.SoftwareDownload || s == ProgrammingState.ProgramNodes || s == ProgrammingState.ReportProgrammingChanges));
                // The bytes the unit received must equal the backend's image for 23001002, found
                // from the solution root.
                Assert.Equal(File.ReadAllBytes(Path.Combine(Root(), "stubs", "Backend", "Data", "software", "23001002.bin")), truck.Uds.Downloaded);
            }
        }

        [Fact]
        public async Task ACampaignOpenForTheProductIsProgrammedAndThenNoLongerOffered()
        {
            using (var truck = Ems())
            using (var backend = new Backend())
            {
                // Its own services instance: used inside the operation callback to pick the
                // campaign and again after the flow to query campaigns.
                var services = Services(backend, new TestLog());
                Product product = null;
                // The callback gets the product read from the vehicle, asserts exactly one open
                // campaign numbered 1100231, and builds the campaign operation over every read
                // node.
                var programming = await Programming(backend, truck, new TestLog(), async read =>
                {
                    // Captured so the same product can be queried once the flow has ended.
                    product = read;
                    var campaign = Assert.Single((await services.GetAvailableCampaigns(read, UpdateFilter.Campaign)).Campaigns);
                    Assert.Equal("1100231", campaign.CampaignNo);
                    return new CampaignOperationDefinition(campaign, read.Nodes.ToList(), false);
                });
                var done = new TaskCompletionSource<Exception>();
                programming.Observable.Subscribe(
                    response =>
                    {
                        if (response is KeyCyclingResponse)
                        {
                            truck.Uds.Dids[0xF181] = Software("23001002");
                            programming.Retry();
                        }

                        if (response is ActionErrorResponse) done.TrySetResult(new Exception("The campaign's flow stopped"));
                    },
                    e => done.TrySetResult(e),
                    () => done.TrySetResult(null));
                programming.ExecuteAsync();

                Assert.Null(await done.Task.WaitAsync(Patience));
                Assert.Equal(File.ReadAllBytes(Path.Combine(Root(), "stubs", "Backend", "Data", "software", "23001002.bin")), truck.Uds.Downloaded);
                // After a successful programming the backend no longer offers the campaign for
                // this product.
                Assert.Empty((await services.GetAvailableCampaigns(product, UpdateFilter.Campaign)).Campaigns);
            }
        }

        [Fact]
        public async Task AStepThatFailsEndsTheFlowAsFailed()
        {
            using (var truck = Ems())
            using (var backend = new Backend())
            {
                // The unit takes no download.
                truck.Uds.Refusals[0x34] = 0x70;
                // The refusal is set before Programming, so it is already active when the flow
                // reaches the download.
                var programming = await Programming(backend, truck, new TestLog());
                var done = new TaskCompletionSource<Exception>();
                // Counts ActionErrorResponses; the flow is cancelled on the first one.
                var errors = 0;
                programming.Observable.Subscribe(
                    response =>
                    {
                        if (response is ActionErrorResponse)
                        {
                            errors++;
                            // Cancelling after the error makes the observable end in onError,
                            // which the NotNull assertion below expects.
                            programming.Cancel();
                        }
                    },
                    e => done.TrySetResult(e),
                    () => done.TrySetResult(null));
                programming.ExecuteAsync();

                var failure = await done.Task.WaitAsync(Patience);
                Assert.NotNull(failure);
                // Exactly one error response, so no step reported a failure twice before the
                // cancel took effect.
                Assert.Equal(1, errors);
                Assert.Empty(truck.Uds.Downloaded);
                // The refused download leaves the unit's software DID at its starting value.
                Assert.Equal(Software("23001001"), truck.Uds.Dids[0xF181]);
            }
        }

        /// <summary>An update of the unit (or the operation made for the product) as the app builds it: the product read from the vehicle, the gateway's services and Fido.</summary>
        private static async Task<IProductProgramming> Programming(Backend backend, FakeDongle truck, TestLog log, Func<Product, Task<OperationDefinition>> operation = null)
        {
            // Every call to the authentication service reports a signed-in user carrying the
            // backend's token.
            var authentication = new SignedIn(backend.Token);
            var gatewayConfig = new PingAccessConfig(backend.BaseUrl, null);
            var metadata = new Vocom2DongleDeviceMetadata("127.0.0.1", "VocomII Variant 3 With J1939", "VocomIIV3WithJ1939", AuthenticationMethod.None);
            var scheduler = await new ActivitySchedulerFactory(log).CreateActivityScheduler(new Vocom2DongleAdapterFactory(metadata),
                new ServicesGatewayFactory(authentication, log, gatewayConfig).CreatePingAccessGateway());

            var identifier = new ProductIdentifier(scheduler, log);
            // The task is created before ExecuteAsync and holds every node from all emitted lists
            // once the identifier completes.
            var read = identifier.Observable.SelectMany(n => n).ToList().ToTask();
            identifier.ExecuteAsync();
            // The product id is fixed; its nodes are whatever the identifier read from the unit.
            var product = new Product(new ProductId(new ChassisId("MDE12", "061234")));
            foreach (var node in await read.WaitAsync(Patience))
            {
                product.AddNode(node);
            }

            var repository = new FileStorage();
            // Without a callback, an UpdateOperationDefinition over all read nodes is used. One
            // FileStorage instance backs both the downloader and the repository argument.
            return new ProductProgrammingFactory().CreateProductProgramming(scheduler, "XW000002", operation == null ? new UpdateOperationDefinition(product.Nodes.ToList(), false) : await operation(product), log,
                Services(backend, log), new FileDownloader(repository, new FidoClient(backend.BaseUrl + "/Fido.Server", log), log), repository, product);
        }

        /// <summary>
        /// Each call builds a new services object from a new factory with the same token and base
        /// URL.
        /// </summary>
        internal static IProductServices Services(Backend backend, TestLog log) =>
            new ProductServicesFactory(new SignedIn(backend.Token), log, new PingAccessConfig(backend.BaseUrl, null), new TestDeviceIdReader()).CreateProductServices();

        /// <summary>
        /// Walks up from the test binaries folder to the first folder that holds BeldaRen.sln. If
        /// no ancestor holds it, the directory becomes null at the file-system root and
        /// Path.Combine throws instead of looping forever.
        /// </summary>
        private static string Root()
        {
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "BeldaRen.sln")))
            {
                // TrimEnd is needed because BaseDirectory ends in a separator, and
                // GetDirectoryName of "a/b/" returns "a/b" rather than "a".
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }

            return root;
        }

        /// <summary>The server stand-in on a free port of 127.0.0.1, with an access token of its sign-in service and what it wrote to its log.</summary>
        internal sealed class Backend : IDisposable
        {
            private readonly Process process;
            private readonly StringBuilder output = new StringBuilder();
            /// <summary>
            /// A fresh temp folder per instance, created when the field is set and deleted with its
            /// contents in Dispose.
            /// </summary>
            private readonly string dataFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "beldaren-test-" + Guid.NewGuid().ToString("N"))).FullName;

            public Backend()
            {
                // Port 0 lets the system choose a free port; the listener is stopped right away so
                // the backend process can bind that port.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                BaseUrl = "http://127.0.0.1:" + port;
                // The configuration is the name of the parent of the binaries folder:
                // ".../bin/Debug/net10.0/" trims to "net10.0", whose parent is "Debug".
                var configuration = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent.Name;
                var dll = Path.Combine(Root(), "stubs", "Backend", "bin", configuration, "net10.0", "Backend.dll");
                var info = new ProcessStartInfo("dotnet", "\"" + dll + "\" --urls " + BaseUrl) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
                // The backend reads its data folder from this variable, so parallel instances
                // don't share files.
                info.Environment["BELDAREN_DATA"] = dataFolder;
                process = Process.Start(info);
                // Output lines arrive on another thread, so appends and the Output getter take the
                // same lock.
                process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
                // Standard error is drained and discarded so the child process never stalls on a
                // full error pipe.
                process.ErrorDataReceived += (sender, e) => { };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
                {
                    // Polls the sign-in endpoint until the backend answers with a token.
                    for (var tries = 0; Token == null; tries++)
                    {
                        try
                        {
                            // AllowAutoRedirect is off so the redirect's Location header can be
                            // read; the token is in its fragment.
                            var answer = client.GetAsync(BaseUrl + "/as/authorization.oauth2?client_id=beldaren&response_type=token&login_hint=asha.kulkarni&redirect_uri=http://127.0.0.1/").Result;
                            var fragment = answer.Headers.Location.Fragment.TrimStart('#');
                            // For a fragment "access_token=abc&token_type=Bearer" this yields
                            // "abc".
                            Token = fragment.Split('&').First(p => p.StartsWith("access_token=")).Substring("access_token=".Length);
                        }
                        catch (AggregateException) when (tries < 300 && !process.HasExited)
                        {
                            // While the server is still starting, .Result throws
                            // AggregateException. Up to 300 tries 100 ms apart, about 30 seconds,
                            // are made while the process is alive; after that the exception
                            // propagates.
                            Thread.Sleep(100);
                        }
                    }
                }
            }

            public string BaseUrl { get; }

            public string Token { get; }

            public string Output
            {
                get { lock (output) return output.ToString(); }
            }

            public void Dispose()
            {
                // Kill(true) ends the whole process tree. WaitForExit follows so the process has
                // ended before its data folder is deleted.
                process.Kill(true);
                process.WaitForExit();
                Directory.Delete(dataFolder, true);
            }
        }

        /// <summary>Signed in with the given access token.</summary>
        internal sealed class SignedIn : IAuthenticationService
        {
            private readonly string token;

            public SignedIn(string token)
            {
                this.token = token;
            }

            /// <summary>
            /// Only flow creation is refused. Every other member reports a signed-in user, a
            /// session expiring one hour after the call and no refresh token.
            /// </summary>
            public AuthenticationFlow GetAuthenticationFlow(AuthenticationFlowType flowType) => throw new NotSupportedException();
            public Task<bool> IsLoggedIn() => Task.FromResult(true);
            public Task LogOut() => Task.CompletedTask;
            public Task<User> GetCurrentUser() => Task.FromResult(new User { Username = "mechanic", UserId = "M100007" });
            public Task<DateTime> GetSessionExpiryTime() => Task.FromResult(DateTime.UtcNow.AddHours(1));
            public Task<bool> HasRefreshToken() => Task.FromResult(false);
            public Task RefreshToken() => Task.CompletedTask;
            /// <summary>
            /// Always the token given to the constructor.
            /// </summary>
            public Task<string> GetAccessToken() => Task.FromResult(token);
        }
    }
}
