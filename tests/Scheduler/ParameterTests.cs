/*
 * Runs the parameter reader, parameter writer and kit writer through an activity scheduler that
 * ActivitySchedulerFactory builds over the Vocom client. Two tests run against a FakeDongle
 * holding one UDS unit and an OnlineStorage, with the Nams class as product services. The third
 * starts the vehicle program as a separate dotnet process and uses the backend's services through
 * a ping-access gateway. Each activity's responses are collected by subscribing to its Observable
 * before ExecuteAsync, then waiting at most Patience for completion.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using BeldaRen.Tests.Helpers;
using Torronix.Apis.ClientServices;
using Torronix.Apis.Configuration;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Nams;
using Torronix.Apis.Nams.Exceptions;
using Torronix.Apis.Nams.GetAvailableCampaigns;
using Torronix.Apis.Nams.OrderSoftware;
using Torronix.Apis.Nams.ProductConfiguration;
using Torronix.Apis.Nams.ReportProgrammingChanges;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Factories;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Factories;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using Torronix.Apis.ServicesGateway;
using Torronix.Apis.ServicesGateway.Factory;
using Xunit;

namespace BeldaRen.Tests.Scheduler
{
    [Collection(FakeDongle.Collection)]
    public class ParameterTests
    {
        /// <summary>
        /// Upper bound on waiting for an activity to complete; WaitAsync throws TimeoutException
        /// when it runs out.
        /// </summary>
        private static readonly TimeSpan Patience = TimeSpan.FromSeconds(40);

        /// <summary>
        /// NAMS: takes every parameter change reported; an order is refused, after noting the nodes it names.
        /// </summary>
        private class Nams : IProductServices
        {
            /// <summary>
            /// Every node list passed to OrderSoftware, kept so the kit test can check which units
            /// were ordered.
            /// </summary>
            public readonly List<Node> OrderedNodes = new List<Node>();

            public Task<bool> ReportParameterChanges(List<Parameter> parameters, Product product) => Task.FromResult(true);

            public Task<OrderSoftwareResponse> OrderSoftware(Operation operation, Product product, List<Node> nodes, string jobId)
            {
                OrderedNodes.AddRange(nodes);
                // Thrown synchronously, before any task is returned, once the nodes have been
                // noted.
                throw new NotSupportedException();
            }

            public Task ReportProgrammingChanges(ProgrammingStatus status, Product product, List<Node> reportedNodes) => throw new NotSupportedException();

            public Task<Product> GetProduct(ChassisId chassisId, ContentFilterType contentFilter) => throw new NotSupportedException();
            public Task<GetAvailableCampaignsResponse> GetAvailableCampaigns(Product product, UpdateFilter updateFilter) => throw new NotSupportedException();
        }

        /// <summary>
        /// Runs one vehicle read of the given codes and flattens the parameters of every reader
        /// response into a single list. The subscription through ToList is made before
        /// ExecuteAsync, so responses pushed at once are still caught, and ToList yields only once
        /// the observable completes.
        /// </summary>
        private static async Task<List<Parameter>> Read(IActivityScheduler scheduler, TestLog log, params string[] codes)
        {
            var reader = new ParameterReader(scheduler, "XW000002", log, codes.ToList(), ParameterProperties.ReadFromVehicle);
            var responses = reader.Observable.ToList().ToTask().WaitAsync(Patience);
            reader.ExecuteAsync();
            return (await responses).OfType<ParameterReaderResponseBase>().SelectMany(r => r.ParameterResults).ToList();
        }

        [Fact]
        public async Task ParameterIsReadWrittenAndReadBackThroughTheDongle()
        {
            var ecu = new UdsEcu(0x10);
            ecu.Dids[0xF197] = new byte[] { 0x00, 0x01, 0x00, 0x02, 0x00, 0x03 };
            ecu.Dids[0xF181] = new byte[] { 1, 5 }.Concat(Encoding.ASCII.GetBytes("23456789A01")).ToArray();
            ecu.Dids[0xF191] = Encoding.ASCII.GetBytes("TEA2+").Concat(new byte[] { 1 }).Concat(Encoding.ASCII.GetBytes("12345678P03")).ToArray();
            // 0x0AF0 read as a 16-bit value is 2800, the value the first read asserts.
            ecu.Dids[0xF40C] = new byte[] { 0x0A, 0xF0 };
            using (new FakeDongle(ecu))
            {
                var log = new TestLog();
                var metadata = new Vocom2DongleDeviceMetadata("127.0.0.1", "VocomII Variant 3 With J1939", "VocomIIV3WithJ1939", AuthenticationMethod.None);
                using (var scheduler = await new ActivitySchedulerFactory(log).CreateActivityScheduler(new Vocom2DongleAdapterFactory(metadata), new OnlineStorage()))
                {
                    var read = Assert.Single(await Read(scheduler, log, "P1I80"));
                    Assert.Equal((ushort)2800, ((ScalarValue<ushort>)read.Value).Value);

                    // The same parameter with only its value changed to 3000 rpm; code, group,
                    // metadata, access mode and source nodes come from the read.
                    var changed = new Parameter(read.ParameterCode, read.ParameterGroup, read.MetaData, new ScalarValue<ushort>(3000, "rpm", "rpm"), read.AccessMode, read.SourceNodes);
                    var nams = new Nams();
                    var product = new Product(new ProductId("YV2A4C2A1VB123456"));
                    // The writer reports through the Nams class, whose ReportParameterChanges
                    // always succeeds.
                    var writer = new ParameterWriter(scheduler, "XW000002", new List<Parameter> { changed }, log, nams, product);
                    var written = writer.Observable.ToList().ToTask().WaitAsync(Patience);
                    writer.ExecuteAsync();
                    await written;

                    // 3000 is 0x0BB8, so the unit must have received a UDS WriteDataByIdentifier
                    // (0x2E) for DID 0xF40C carrying 0B-B8.
                    Assert.Contains(ecu.Requests, r => BitConverter.ToString(r) == "2E-F4-0C-0B-B8");
                    // Reading again returns 3000, so the unit kept the written value.
                    Assert.Equal((ushort)3000, ((ScalarValue<ushort>)Assert.Single(await Read(scheduler, log, "P1I80")).Value).Value);

                    // Without codes (the short constructor's default) the read runs with an empty code list;
                    // this online storage then names its one parameter.
                    var reader = new ParameterReader(scheduler, "XW000002", log, paramProperties: ParameterProperties.ReadFromVehicle);
                    var responses = reader.Observable.ToList().ToTask().WaitAsync(Patience);
                    reader.ExecuteAsync();
                    Assert.Equal("P1I80", Assert.Single((await responses).OfType<ParameterReaderResponseBase>().SelectMany(r => r.ParameterResults)).ParameterCode);
                }
            }
        }

        [Fact]
        public async Task AKitIsOrderedForTheNodesReadFromTheVehicle()
        {
            var ecu = new UdsEcu(0x10);
            ecu.Dids[0xF197] = new byte[] { 0x00, 0x01, 0x00, 0x02, 0x00, 0x03 };
            using (new FakeDongle(ecu))
            {
                var log = new TestLog();
                var metadata = new Vocom2DongleDeviceMetadata("127.0.0.1", "VocomII Variant 3 With J1939", "VocomIIV3WithJ1939", AuthenticationMethod.None);
                using (var scheduler = await new ActivitySchedulerFactory(log).CreateActivityScheduler(new Vocom2DongleAdapterFactory(metadata), new OnlineStorage()))
                {
                    var nams = new Nams();
                    var kit = new ParameterWriterKit(scheduler, "XW000002", "85004003", new List<Parameter>(), log, nams, new Product(new ProductId("YV2A4C2A1VB123456")));
                    var responses = kit.Observable.ToList().ToTask().WaitAsync(Patience);
                    kit.ExecuteAsync();

                    // This NAMS takes no order; the order names the control unit that was read.
                    await Assert.ThrowsAsync<NotSupportedException>(() => responses);
                    Assert.Equal(0x10, Assert.Single(nams.OrderedNodes).PhysicalAddress);
                }
            }
        }

        /// <summary>
        /// A kit ordered from the server stand-in's NAMS (stubs/Backend) on the vehicle stand-in (stubs/Vehicle): the nodes are
        /// read (their minimal read names each unit faulty, as it reads no main software), the kit's parameters written to the
        /// telematics unit and the kit reported; ordered again, it is already applied; an unknown kit is not found.
        /// </summary>
        [Fact]
        public async Task AKitOfNamsIsWrittenOnceAndAnUnknownKitIsNotFound()
        {
            using (var backend = new ProductProgrammingTests.Backend())
            using (var vehicle = Process.Start(new ProcessStartInfo("dotnet", $"\"{AppSession.VehicleDll}\" --address 127.0.0.1") { RedirectStandardOutput = true }))
            {
                try
                {
                    vehicle.BeginOutputReadLine();
                    AppSession.WaitForPort(27015, vehicle);
                    // The Vocom client's sockets, as the phone gives them (FakeDongle sets them for the other tests).
                    Torronix.Vocom2Rp1210Client.Architecture.NetFactory = new Torronix.Vocom2Rp1210Client.Droid.NetFactory();
                    var log = new TestLog();
                    var authentication = new ProductProgrammingTests.SignedIn(backend.Token);
                    var gateway = new PingAccessConfig(backend.BaseUrl, null);
                    var nams = ProductProgrammingTests.Services(backend, log);
                    var product = new Product(new ProductId(new ChassisId("MDE12", "061234")));
                    var metadata = new Vocom2DongleDeviceMetadata("127.0.0.1", "VocomII Variant 3 With J1939", "VocomIIV3WithJ1939", AuthenticationMethod.None);
                    // Unlike the FakeDongle tests, this scheduler is given the ping-access gateway
                    // in place of an OnlineStorage.
                    using (var scheduler = await new ActivitySchedulerFactory(log).CreateActivityScheduler(new Vocom2DongleAdapterFactory(metadata),
                        new ServicesGatewayFactory(authentication, log, gateway).CreatePingAccessGateway()))
                    {
                        // Starts a kit write for the given number and returns the pending task of
                        // all its responses; the subscription is made before ExecuteAsync.
                        Task<IList<IResponse>> Kit(string number)
                        {
                            var kit = new ParameterWriterKit(scheduler, "XW000002", number, new List<Parameter>(), log, nams, product);
                            var responses = kit.Observable.ToList().ToTask().WaitAsync(Patience);
                            kit.ExecuteAsync();
                            return responses;
                        }

                        // The first order of kit 85004003 completes without any WarningResponse.
                        Assert.DoesNotContain(await Kit("85004003"), r => r is WarningResponse);
                        // Each parameter becomes "code value" and the list is sorted, so the read
                        // order does not matter; dynamic reads Value without naming the value's
                        // type.
                        Assert.Equal(new[] { "P1PRI 60", "P1VSL 85" }, (await Read(scheduler, log, "P1VSL", "P1PRI")).Select(p => p.ParameterCode + " " + ((dynamic)p.Value).Value).OrderBy(v => v));

                        // Ordering the same kit again is not a failure: it yields exactly one
                        // WarningResponse, whose error is KitAlreadyAppliedException.
                        Assert.IsType<KitAlreadyAppliedException>(((WarningResponse)Assert.Single(await Kit("85004003"), r => r is WarningResponse)).Error);
                        // An unknown kit number fails the whole activity with a
                        // ClientServicesException whose inner exception is KitNotFoundException.
                        Assert.IsType<KitNotFoundException>((await Assert.ThrowsAsync<ClientServicesException>(() => Kit("85009999"))).InnerException);
                    }
                }
                finally
                {
                    // Kill(true) ends the vehicle program's whole process tree even after a failed
                    // assertion, and WaitForExit returns only once it has exited.
                    vehicle.Kill(true);
                    vehicle.WaitForExit();
                }
            }
        }
    }
}
