/*
 * Runs a routine on a UdsEcu at 0x10 in two ways: directly through RoutineWithMonitoring, and
 * through the routine executor the scheduler hands out. OnControlUnit sets up the unit and dongle
 * and connects a scheduler with an OnlineStorage gateway. It reads the identification of the nodes
 * and passes the single node with a NodeNameId to the test's job. The scheduler and dongle are
 * disposed once the job returns. Each test gathers all responses until the observable completes,
 * then checks the routine response and the raw requests the unit recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using BeldaRen.Tests.Helpers;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Factories;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.ISO15765;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Factories;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Nodes;
using Torronix.Apis.ProductCommunication.Scheduler.Routines;
using Torronix.Apis.ServicesGateway;
using Xunit;

namespace BeldaRen.Tests.Scheduler
{
    [Collection(FakeDongle.Collection)]
    public class RoutineTests
    {
        /// <summary>
        /// Upper bound on waiting for a whole observable; exceeding it throws TimeoutException.
        /// </summary>
        private static readonly TimeSpan Patience = TimeSpan.FromSeconds(40);

        [Fact]
        public async Task RoutineWithMonitoringRunsOnTheControlUnitToItsEnd()
        {
            await OnControlUnit(async (scheduler, node, log, ecu) =>
            {
                // Monitors parameter P1I80 on the read node, with a MonitoringInterval of 10.
                var monitoring = new ParameterMonitoringOperation { MonitoringInterval = 10, ParameterCodes = new Dictionary<Node, List<string>> { { node, new List<string> { "P1I80" } } } };
                var routine = new RoutineWithMonitoring(scheduler, "XW000002", new RoutineDefinition { RoutineCode = "R1TST", Node = node }, log, monitoring);
                // Subscribed before Start so that every response is gathered; the task finishes
                // only when the routine's observable completes.
                var responses = routine.Observable.ToList().ToTask().WaitAsync(Patience);
                routine.Start();

                // Started, polled while busy, then its result: completed normally.
                Assert.Equal(0, Assert.Single((await responses).OfType<Iso15765RoutineResponse>()).StatusByte);
                // Service 0x31 with sub-function 03 for routine 0x0301 is the results request, so
                // the result was polled from the unit.
                Assert.Contains(ecu.Requests, r => r.SequenceEqual(new byte[] { 0x31, 0x03, 0x03, 0x01 }));
            });
        }

        [Fact]
        public async Task RoutineExecutorOfTheSchedulerRunsTheRoutineOnceOnTheMonitoredNode()
        {
            await OnControlUnit(async (scheduler, node, log, ecu) =>
            {
                var monitoring = new ParameterMonitoringOperation { MonitoringInterval = 10, ParameterCodes = new Dictionary<Node, List<string>> { { node, new List<string> { "P1I80" } } } };
                // The executor is looked up by product id, routine code and node id instead of
                // being handed the node object.
                var routine = scheduler.GetRoutineExecutor(node.ProductId, monitoring, "R1TST", node.NodeId);
                var responses = routine.Observable.ToList().ToTask().WaitAsync(Patience);
                routine.Start();

                Assert.Equal(0, Assert.Single((await responses).OfType<Iso15765RoutineResponse>()).StatusByte);
                // Single with the start request 31 01 03 01 fails if the executor started the
                // routine more than once.
                Assert.Single(ecu.Requests, r => r.SequenceEqual(new byte[] { 0x31, 0x01, 0x03, 0x01 }));
            });
        }

        /// <summary>
        /// A control unit at 0x10 with its name, VIN and part numbers and a routine 0x0301 that runs for a
        /// second; the job gets the scheduler connected to it and its node as read from it.
        /// </summary>
        private static async Task OnControlUnit(Func<IActivityScheduler, Node, TestLog, UdsEcu, Task> job)
        {
            var ecu = new UdsEcu(0x10);
            ecu.Dids[0xF197] = new byte[] { 0x00, 0x01, 0x00, 0x02, 0x00, 0x03 };
            ecu.Dids[0xF190] = Encoding.ASCII.GetBytes("YV2A4C2A1VB123456");
            ecu.Dids[0xF181] = new byte[] { 1, 5 }.Concat(Encoding.ASCII.GetBytes("23456789A01")).ToArray();
            ecu.Dids[0xF191] = Encoding.ASCII.GetBytes("TEA2+").Concat(new byte[] { 1 }).Concat(Encoding.ASCII.GetBytes("12345678P03")).ToArray();
            ecu.Dids[0xF40C] = new byte[] { 0x0A, 0xF0 };
            ecu.Routines[0x0301] = (TimeSpan.FromSeconds(1), 0xD101);
            using (new FakeDongle(ecu))
            {
                var log = new TestLog();
                var metadata = new Vocom2DongleDeviceMetadata("127.0.0.1", "VocomII Variant 3 With J1939", "VocomIIV3WithJ1939", AuthenticationMethod.None);
                // The OnlineStorage instance serves as the scheduler's gateway here.
                using (var scheduler = await new ActivitySchedulerFactory(log).CreateActivityScheduler(new Vocom2DongleAdapterFactory(metadata), new OnlineStorage()))
                {
                    // No node ids are given, and only identification properties are requested.
                    var reader = new NodeReader(scheduler, log, new List<NodeId>(), NodeProperties.Identification);
                    var nodes = reader.Observable.SelectMany(n => n).ToList().ToTask().WaitAsync(Patience);
                    reader.ExecuteAsync();
                    // Single with a predicate fails unless exactly one read node carries a
                    // NodeNameId.
                    await job(scheduler, Assert.Single(await nodes, n => n.NodeId is NodeNameId), log, ecu);
                }
            }
        }
    }
}
