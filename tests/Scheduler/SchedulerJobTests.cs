/*
 * Tests the scheduler's node reading, product identification, fault reading and fault clearing on
 * one truck: a UDS unit at 0x10 and a J1939 unit at 0 behind one FakeDongle. Unless a test passes
 * its own gateway, Connect uses the local Gateway class, which records each path and throws, so
 * these jobs need no server. Collect turns a job's observable into its full list of responses
 * under a time limit. Each test calls Collect before ExecuteAsync. Assertions check both the
 * results and the raw request bytes the UDS unit recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BeldaRen.Tests.Helpers;
using Torronix.Apis.Domain.Faults;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Factories;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.ISO15765;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Exceptions;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Factories;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Faults;
using Torronix.Apis.ProductCommunication.Scheduler.Nodes;
using Torronix.Apis.ProductCommunication.Scheduler.Products;
using Torronix.Apis.ServicesGateway;
using Xunit;
using FaultReaderFilter = Torronix.Apis.ProductCommunication.Adapter.Common.FaultReaderFilter;

namespace BeldaRen.Tests.Scheduler
{
    [Collection(FakeDongle.Collection)]
    public class SchedulerJobTests
    {
        private static readonly TimeSpan Patience = TimeSpan.FromSeconds(40);

        /// <summary>
        /// The maker's gateway: records every call and answers none, so a job that needs it fails visibly.
        /// </summary>
        private class Gateway : IPingAccessGateway
        {
            /// <summary>
            /// Guarded by a lock in Fail, since calls may come from more than one thread.
            /// </summary>
            public readonly List<string> Paths = new List<string>();

            public Task<PingAccessResponse> GetAsync(PingAccessRequest request, CancellationToken token = default) => Fail(request);
            public Task<PingAccessResponse> PostAsync(PingAccessRequest request, CancellationToken token = default) => Fail(request);
            public Task<PingAccessResponse> PostAsync(PingAccessRequest request, Dictionary<string, string> extraHeaders, CancellationToken token = default) => Fail(request);

            private Task<PingAccessResponse> Fail(PingAccessRequest request)
            {
                // The path is recorded before throwing, so it stays visible even though the call
                // failed.
                lock (Paths) Paths.Add(request.RelativePath);
                // Thrown synchronously from the call itself, not returned as a faulted task.
                throw new InvalidOperationException("No gateway here: " + request.RelativePath);
            }
        }

        /// <summary>
        /// A truck: a UDS control unit at 0x10 with its name, part numbers and VIN, and a J1939 engine unit at 0.
        /// </summary>
        private static FakeDongle Truck()
        {
            var ecu = new UdsEcu(0x10);
            ecu.Dids[0xF197] = new byte[] { 0x00, 0x01, 0x00, 0x02, 0x00, 0x03 };
            ecu.Dids[0xF190] = Encoding.ASCII.GetBytes("YV2A4C2A1VB123456");
            // Main software 23456789 A01 (module type 5), hardware 12345678 P03, serial number.
            ecu.Dids[0xF181] = new byte[] { 1, 5 }.Concat(Encoding.ASCII.GetBytes("23456789A01")).ToArray();
            ecu.Dids[0xF191] = Encoding.ASCII.GetBytes("TEA2+").Concat(new byte[] { 1 }).Concat(Encoding.ASCII.GetBytes("12345678P03")).ToArray();
            ecu.Dids[0xF18C] = Encoding.ASCII.GetBytes("SN000042");
            // The J1939 unit at address 0x00 is the second node found by product identification.
            return new FakeDongle(ecu, new J1939Ecu(0x00));
        }

        private static async Task<IActivityScheduler> Connect(TestLog log, IPingAccessGateway gateway = null)
        {
            var metadata = new Vocom2DongleDeviceMetadata("127.0.0.1", "VocomII Variant 3 With J1939", "VocomIIV3WithJ1939", AuthenticationMethod.None);
            return await new ActivitySchedulerFactory(log).CreateActivityScheduler(new Vocom2DongleAdapterFactory(metadata), gateway ?? new Gateway());
        }

        /// <summary>
        /// ToList emits only when the observable completes. An onError faults the task, and after
        /// 40 seconds WaitAsync throws TimeoutException.
        /// </summary>
        private static Task<IList<T>> Collect<T>(IObservable<T> observable) => observable.ToList().ToTask().WaitAsync(Patience);

        [Fact]
        public async Task NodesAreReadFromTheControlUnitThroughTheDongle()
        {
            using (var truck = Truck())
            {
                var log = new TestLog();
                using (var scheduler = await Connect(log))
                {
                    // An empty node list and only the node-name property.
                    var reader = new NodeReader(scheduler, log, new List<NodeId>(), NodeProperties.NodeName);
                    var nodes = Collect(reader.Observable.SelectMany(n => n));
                    reader.ExecuteAsync();

                    var node = Assert.Single(await nodes, n => n.NodeId is NodeNameId);
                    Assert.Equal(0x10, node.PhysicalAddress);
                    Assert.Equal("YV2A4C2A1VB123456", node.ProductId.Vin.ToString());
                    // Functional tester present finds the node, then its name, chassis id and VIN are read.
                    Assert.Equal(new[] { "3E-00", "22-F1-97", "22-01-00", "22-F1-90" },
                        truck.Uds.Requests.Select(r => BitConverter.ToString(r)).Distinct().ToArray());
                }
            }
        }

        [Fact]
        public async Task ProductIdentifierReadsTheTrucksJ1939AndIso15765Nodes()
        {
            using (var truck = Truck())
            {
                var log = new TestLog();
                using (var scheduler = await Connect(log))
                {
                    var identifier = new ProductIdentifier(scheduler, log);
                    var nodes = Collect(identifier.Observable.SelectMany(n => n));
                    identifier.ExecuteAsync();

                    // On J1939 the nodes are found by their address claims, on ISO 15765 by their node names.
                    var found = await nodes;
                    Assert.Equal(2, found.Count);
                    // J1939Id("0") is compared by Equals, so the node's physical address 0 must
                    // come from the J1939 unit.
                    Assert.Equal(0, Assert.Single(found, n => n.NodeId.Equals(new J1939Id("0"))).PhysicalAddress);
                    Assert.Equal(0x10, Assert.Single(found, n => n.NodeId is NodeNameId).PhysicalAddress);
                }
            }
        }

        [Fact]
        public async Task FaultReaderListsTheStoredDtcsOfTheControlUnit()
        {
            using (var truck = Truck())
            {
                // In UDS status bits, 0x09 is test failed plus confirmed, and 0x08 is confirmed
                // only.
                truck.Uds.Dtcs[0xC1F3A2] = 0x09;
                truck.Uds.Dtcs[0x012345] = 0x08;
                // Status 0 sets no bit, so neither filter below lists this code.
                truck.Uds.Dtcs[0x0ABCDE] = 0x00;
                var log = new TestLog();
                using (var scheduler = await Connect(log))
                {
                    // Each call builds a new FaultReader with the given filter and returns the
                    // 24-bit codes in the order reported.
                    async Task<int[]> Read(FaultReaderFilter filter)
                    {
                        var reader = new FaultReader(scheduler, log, null, false, filter);
                        var responses = Collect(reader.Observable);
                        reader.ExecuteAsync();

                        var faults = (await responses).OfType<Iso15765FaultReaderResponse>().SelectMany(r => r.FaultResults).ToList();
                        // Rebuilds the code from its three bytes: C1, F3 and A2 give 0xC1 << 16 |
                        // 0xF3 << 8 | 0xA2 = 0xC1F3A2, since shifts bind tighter than |.
                        return faults.Select(f => ((Tea2PlusFaultIdentifier)f.Identifier).HighByte << 16 | ((Tea2PlusFaultIdentifier)f.Identifier).MiddleByte << 8 | ((Tea2PlusFaultIdentifier)f.Identifier).FailureTypeByte).ToArray();
                    }

                    Assert.Equal(new[] { 0xC1F3A2, 0x012345 }, await Read(FaultReaderFilter.All));

                    // The status mask follows the filter: test failed, confirmed and failed since the last clear.
                    Assert.Equal(new[] { 0xC1F3A2, 0x012345 }, await Read(FaultReaderFilter.IncludeActive | FaultReaderFilter.IncludeInactive | FaultReaderFilter.IncludeInactiveHealed));
                    // 0x29 is 0x01 | 0x08 | 0x20, the three status bits named above.
                    Assert.Contains(truck.Uds.Requests, r => BitConverter.ToString(r) == "19-02-29");
                }
            }
        }

        [Fact]
        public async Task FaultReaderFailsOnAFilterTheControlUnitCannotReadInsteadOfListingNoFaults()
        {
            using (var truck = Truck())
            {
                truck.Uds.Dtcs[0xC1F3A2] = 0x09;
                var log = new TestLog();
                using (var scheduler = await Connect(log))
                {
                    // On ISO 15765 historical faults are read only together with the previously active ones.
                    var reader = new FaultReader(scheduler, log, null, false, FaultReaderFilter.HistoricalFaults);

                    // The unsupported filter is rejected synchronously by ExecuteAsync, not
                    // reported through the observable.
                    Assert.Throws<NotSupportedException>(() => reader.ExecuteAsync());
                }
            }
        }

        [Fact]
        public async Task FaultClearerReportsThatTheJ1939NodeIsNotCleared()
        {
            using (Truck())
            {
                var log = new TestLog();
                using (var scheduler = await Connect(log))
                {
                    // The J1939 engine node is the only target; 15000 is passed as given.
                    var clearer = new FaultClearer(scheduler, log, new List<NodeId> { new J1939Id("0") }, 15000);
                    var outcome = Collect(clearer.Observable);
                    clearer.ExecuteAsync();

                    // The J1939 adapters clear no faults: the clearer ends with that error instead of completing.
                    var error = await Assert.ThrowsAsync<ParallelExecutionException>(() => outcome);
                    Assert.IsType<NotSupportedException>(Assert.Single(error.Exceptions));
                }
            }
        }
    }
}
