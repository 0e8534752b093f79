using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using BeldaRen.Tests.Helpers;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Factories;
using FaultReaderFilter = Torronix.Apis.ProductCommunication.Adapter.Common.FaultReaderFilter;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Factories;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Nodes;
using Torronix.Apis.ServicesGateway;
using Xunit;

namespace BeldaRen.Tests.Scheduler
{
    [Collection("Dongle")]
    public class SchedulerJobTests
    {
        /// <summary>
        /// The maker's gateway: answers nothing, so a job that needs it fails visibly.
        /// </summary>
        private class Gateway : IPingAccessGateway
        {
            public readonly List<string> Paths = new List<string>();

            public Task<PingAccessResponse> GetAsync(PingAccessRequest request, CancellationToken token = default) => Fail(request);
            public Task<PingAccessResponse> PostAsync(PingAccessRequest request, CancellationToken token = default) => Fail(request);
            public Task<PingAccessResponse> PostAsync(PingAccessRequest request, Dictionary<string, string> extraHeaders, CancellationToken token = default) => Fail(request);

            private Task<PingAccessResponse> Fail(PingAccessRequest request)
            {
                lock (Paths) Paths.Add(request.RelativePath);
                throw new InvalidOperationException("No gateway here: " + request.RelativePath);
            }
        }

        private static async Task<IActivityScheduler> Connect(TestLog log, Gateway gateway)
        {
            var metadata = new Vocom2DongleDeviceMetadata("127.0.0.1", "VocomII Variant 3 With J1939", "VocomIIV3WithJ1939", AuthenticationMethod.None);
            return await new ActivitySchedulerFactory(log).CreateActivityScheduler(new Vocom2DongleAdapterFactory(metadata), gateway);
        }

        [Fact]
        public async Task NodesAreReadFromTheControlUnitThroughTheDongle()
        {
            using (var vehicle = new FakeVehicle())
            {
                vehicle.Dids[0xF197] = new byte[] { 0x00, 0x01, 0x00, 0x02, 0x00, 0x03 };
                vehicle.Dids[0xF190] = System.Text.Encoding.ASCII.GetBytes("YV2A4C2A1VB123456");
                var log = new TestLog();
                using (var scheduler = await Connect(log, new Gateway()))
                {
                    var reader = new NodeReader(scheduler, log, new List<NodeId>(), NodeProperties.NodeName);
                    var nodes = reader.Observable.SelectMany(n => n).ToList().ToTask();
                    reader.ExecuteAsync();

                    var node = Assert.Single(await nodes.WaitAsync(TimeSpan.FromSeconds(30)));
                    Assert.Equal(FakeVehicle.EcuAddress, node.PhysicalAddress);
                    Assert.Equal("YV2A4C2A1VB123456", node.ProductId.Vin.ToString());
                    // Functional tester present finds the node, then its name, chassis id and VIN are read.
                    Assert.Equal(new[] { "3E-00", "22-F1-97", "22-01-00", "22-F1-90" },
                        vehicle.UdsRequests.Select(r => BitConverter.ToString(r)).Distinct().ToArray());
                }
            }
        }
    }
}
