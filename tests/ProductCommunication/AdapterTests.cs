/*
 * Runs the vehicle adapters against a FakeDongle through the Vocom client: ISO 15765, J1939 and
 * J1587 fault, node and parameter reads, cancelling a fault request, refused and reused
 * connections, builder argument checks and dongle authentication. Each test builds a connection
 * adapter for one protocol from Vocom(), wraps it in that protocol's factory-requests object,
 * configures a builder, builds and runs the adapter, and collects its responses with Execute. Node
 * lists reach fault and parameter readers through a Subject<IResponse> handed to WithObserver,
 * either pushed by hand or published by a node reader run first, so the order of configuring,
 * pushing and building matters. Tests that open a connection close it before their FakeDongle is
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BeldaRen.Tests.Helpers;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.Apis.Domain.Faults;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Factories;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Adapter.Common.Parameters;
using Torronix.Apis.ProductCommunication.Adapter.Iso15765.Extensions;
using Torronix.Apis.ProductCommunication.Adapter.Iso15765.Factories;
using Torronix.Apis.ProductCommunication.Adapter.J1587.Extensions;
using Torronix.Apis.ProductCommunication.Adapter.J1587.Factories;
using Torronix.Apis.ProductCommunication.Adapter.J1939.Extensions;
using Torronix.Apis.ProductCommunication.Adapter.J1939.Factories;
using Torronix.Apis.ProductCommunication.Adapter.J1939.Models;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.ISO15765;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.SAEJ1587;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.SAEJ1939;
using Xunit;
using IAdapter = Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter.IAdapter;

namespace BeldaRen.Tests.ProductCommunication
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel, so tests sharing FakeDongle's
    /// collection cannot overlap on the fake dongle.
    /// </summary>
    [Collection(FakeDongle.Collection)]
    public class AdapterTests
    {
        /// <summary>
        /// Physical address of the UDS unit in the ISO 15765 tests; Tea2PlusNode is given the same
        /// address, and the fault read attributes the unit's DTC to that node.
        /// </summary>
        private const byte EcuAddress = 0x10;

        /// <summary>
        /// The dongle's communication interface as the scheduler gets it from the app's device
        /// metadata (no authentication), with the socket factory the app installs.
        /// </summary>
        private static ICommunicationInterfaceAdapter Vocom()
        {
            // The Vocom client's socket factory is a static setting, so it is set again before
            // each adapter is created.
            Torronix.Vocom2Rp1210Client.Architecture.NetFactory = new Torronix.Vocom2Rp1210Client.Droid.NetFactory();
            var metadata = new Vocom2DongleDeviceMetadata("127.0.0.1", "Vocom", "VocomIIV3", AuthenticationMethod.None);
            return new Vocom2DongleAdapterFactory(metadata).CreateCommunicationInterfaceAdapter();
        }

        /// <summary>
        /// Subscribes to the adapter's execution and blocks until it completes or fails, for at
        /// most 30 seconds, asserting if neither happens. Every response pushed before then is
        /// returned, and a failure comes back through error instead of being thrown, so a test can
        /// check both. The subscription is disposed once the wait ends.
        /// </summary>
        private static List<IResponse> Execute(IObservable<IResponse> execution, out Exception error)
        {
            var responses = new List<IResponse>();
            Exception failure = null;
            var done = new ManualResetEventSlim();
            using (execution.Subscribe(responses.Add, e => { failure = e; done.Set(); }, done.Set))
            {
                Assert.True(done.Wait(TimeSpan.FromSeconds(30)), "the adapter neither completed nor failed");
            }

            error = failure;
            return responses;
        }

        private static Node Tea2PlusNode(ushort physicalAddress)
        {
            // Builds the known node with name id 12/3/0 at the given physical address, holding one
            // MSW module.
            var node = new Node(new NodeNameId("12", "3", "0")) { PhysicalAddress = physicalAddress };
            node.AddModule(new Tea2PlusModule(ModuleType.Msw, "23456789"));
            return node;
        }

        [Fact]
        public void Iso15765FaultReadTurnsTheEcusDtcReplyIntoFaultsOfTheKnownNode()
        {
            var log = new TestLog();
            // The unit holds two DTCs with status bytes 0x09 and 0x04; only 0xC1F3A2 is expected
            // back, and 0x04 shares no bit with the status mask 0x09 that the request checked
            // below carries.
            var ecu = new UdsEcu(EcuAddress) { Dtcs = { { 0xC1F3A2, 0x09 }, { 0x012345, 0x04 } } };
            using (var dongle = new FakeDongle(ecu))
            {
                var connectionAdapter = new Iso15765CommunicationInterfaceFactory(CanId.ExternalBus, 500000, 1).CreateConnectionAdapter(Vocom(), log);
                var requests = new Tea2PlusApciFactoryRequests(connectionAdapter, null, log, new SetApciParametersService(), new ApciParameterValidationService());
                var nodeReaderResults = new Subject<IResponse>();
                // An empty node-id list does not exclude the node pushed below: the single fault
                // is still expected from it.
                var builder = new Iso15765AdapterBuilderFactory().FaultReaderAdapterBuilder(requests)
                    .WithObserver(nodeReaderResults)
                    .WithNodeIds(new List<NodeId>())
                    .WithFilters(FaultReaderFilter.ActiveFaults | FaultReaderFilter.PreviouslyActiveFaults);
                ((IAdapterBuilderBase)builder).WithProgress(new ProgressStatus());
                // Pushed after WithObserver has been given the subject and before Build; a Subject
                // keeps no past values, so only observers already attached receive it.
                nodeReaderResults.OnNext(new Iso15765NodeReaderResponse(new List<Node> { Tea2PlusNode(EcuAddress) }));

                var adapter = (IFaultReaderAdapter)builder.Build();
                var responses = Execute(adapter.ExecuteAsync(), out var error);
                requests.CloseConnection();

                Assert.Null(error);
                var fault = Assert.Single(responses.OfType<Iso15765FaultReaderResponse>().SelectMany(r => r.FaultResults));
                Assert.Equal(new NodeNameId("12", "3", "0"), fault.NodeId);
                var identifier = Assert.IsType<Tea2PlusFaultIdentifier>(fault.Identifier);
                // The three bytes of DTC 0xC1F3A2 land in order in HighByte, MiddleByte and
                // FailureTypeByte.
                Assert.Equal(new byte[] { 0xC1, 0xF3, 0xA2 }, new[] { identifier.HighByte, identifier.MiddleByte, identifier.FailureTypeByte });
                // Bytes 5 to 8 of some sent message must be a single-frame length of 3 followed by
                // the UDS request 0x19 0x02 0x09, a read of DTCs by status mask 0x09.
                Assert.Contains(dongle.Messages, m => m.Skip(5).Take(4).SequenceEqual(new byte[] { 0x03, 0x19, 0x02, 0x09 }));
                // The dongle records the protocol of each connect, and this adapter's first
                // connect must name ISO 15765.
                Assert.StartsWith("ISO15765", dongle.Connects.First());
            }
        }

        /// <summary>
        /// Two units with the same software hold different values of P1I80: the vehicle read reports the conflict as
        /// that parameter's error and completes.
        /// </summary>
        [Fact]
        public void Iso15765VehicleParameterReadOfTwoUnitsThatDisagreeReportsTheConflictAndCompletes()
        {
            // Builds one unit; the two units differ only in address, the last byte of DID 0xF197
            // and the value of DID 0xF40C, so they report the same software with different
            // parameter values.
            UdsEcu Unit(byte address, byte position, byte[] value)
            {
                var unit = new UdsEcu(address);
                unit.Dids[0xF197] = new byte[] { 0x00, 0x01, 0x00, 0x02, 0x00, position };
                unit.Dids[0xF181] = new byte[] { 1, 5 }.Concat(Encoding.ASCII.GetBytes("23456789A01")).ToArray();
                unit.Dids[0xF191] = Encoding.ASCII.GetBytes("TEA2+").Concat(new byte[] { 1 }).Concat(Encoding.ASCII.GetBytes("12345678P03")).ToArray();
                unit.Dids[0xF40C] = value;
                return unit;
            }

            var log = new TestLog();
            // The units hold 0x0AF0 (2800) and 0x0BB8 (3000) for the parameter, so reading it
            // across both units meets two values.
            using (new FakeDongle(Unit(0x10, 3, new byte[] { 0x0A, 0xF0 }), Unit(0x11, 4, new byte[] { 0x0B, 0xB8 })))
            {
                var connectionAdapter = new Iso15765CommunicationInterfaceFactory(CanId.ExternalBus, 500000, 1).CreateConnectionAdapter(Vocom(), log);
                var requests = new Tea2PlusApciFactoryRequests(connectionAdapter, new OnlineStorage(), log, new SetApciParametersService(), new ApciParameterValidationService());
                var builders = new Iso15765AdapterBuilderFactory();
                var nodeReaderResults = new Subject<IResponse>();
                var nodeReader = ((IAdapterBuilderBase)builders.NodeReaderAdapterBuilder(requests).WithProperties(new NodePropertyMetadata(NodeProperties.Identify)))
                    .WithSubscriber(nodeReaderResults)
                    .WithProgress(new ProgressStatus());
                // The parameter reader observes the subject that the node reader publishes to, and
                // it is configured before the node reader runs, so the identified nodes published
                // on that subject reach it.
                var parameterReader = builders.ParameterReaderAdapterBuilder(requests)
                    .WithFilters(new List<string> { "P1I80" })
                    .WithObserver(nodeReaderResults)
                    .WithProperties(new ParameterReaderPropertyMetadata(ParameterProperties.ReadFromVehicle));
                ((IAdapterBuilderBase)parameterReader).WithProgress(new ProgressStatus());

                // The node reader must run first, since its published nodes are what the parameter
                // reader works from; only its error is kept, not its responses.
                Execute(((IAdapter)nodeReader.Build()).ExecuteAsync(), out var nodeReaderError);
                var responses = Execute(((IAdapter)parameterReader.Build()).ExecuteAsync(), out var error);
                requests.CloseConnection();

                Assert.Null(nodeReaderError);
                Assert.Null(error);
                // The disagreement does not fail the whole read: exactly one
                // ParameterErrorResponse names P1I80, and the run still completes without an
                // error.
                var conflict = Assert.Single(responses.OfType<ParameterErrorResponse>());
                Assert.Equal("P1I80", conflict.ErrorCode);
                Assert.IsType<ParameterValueConflictException>(conflict.ParameterError);
            }
        }

        [Fact]
        public void J1939Dm1OfTheEngineBecomesActiveFaultsWithSpnAndFmi()
        {
            var log = new TestLog();
            // 0x7BEEF needs 19 bits, the full width of a J1939 SPN, so it only comes back intact
            // if every SPN bit is decoded; the third value of each tuple is not asserted.
            var engine = new J1939Ecu(0x00) { Bus = (500, 1), ActiveDtcs = { (100, 1, 3), (0x7BEEF, 18, 1) } };
            using (var dongle = new FakeDongle(engine))
            {
                var connectionAdapter = new J1939CommunicationInterfaceFactory(500000, 1).CreateConnectionAdapter(Vocom(), log);
                var requests = new J1939FactoryRequests(connectionAdapter, null, log, new ApciArchitectureAnalyzer());
                var nodeReaderResults = new Subject<IResponse>();
                var builder = new J1939AdapterBuilderFactory().FaultReaderAdapterBuilder(requests)
                    .WithNodeIds(new List<NodeId>())
                    .WithObserver(nodeReaderResults)
                    .WithFilters(FaultReaderFilter.All);
                ((IAdapterBuilderBase)builder).WithProgress(new ProgressStatus());
                // Node id 0 matches the engine's source address 0x00, and every fault below must
                // be attributed to it.
                nodeReaderResults.OnNext(new J1939NodeReaderResponse(new List<Node> { new Node(new J1939Id("0")) }));

                var adapter = (IFaultReaderAdapter)builder.Build();
                var responses = Execute(adapter.ExecuteAsync(), out var error);
                requests.CloseConnection();

                Assert.Null(error);
                // Collected as the fault list page collects them: every response's faults in one list.
                var faults = responses.OfType<J1939FaultReaderResponse>().SelectMany(r => r.FaultResults).ToList();
                // Faults must come back in the order the ECU lists them, each reduced here to its
                // SPN and FMI.
                Assert.Equal(new[] { (100, 1), (0x7BEEF, 18) }, faults.Select(f => ((int)((J1939FaultIdentifier)f.Identifier).Spn, (int)((J1939FaultIdentifier)f.Identifier).Fmi)).ToArray());
                Assert.All(faults, f => Assert.Equal(new J1939Id("0"), f.NodeId));
                Assert.All(faults, f => Assert.True(((J1939FaultStatus)f.FaultStatus).IsActive));
                Assert.StartsWith("J1939", dongle.Connects.First());
            }
        }

        [Fact]
        public void J1939NodeReadWithANodeFilterGivesOnlyTheFilteredUnit()
        {
            var log = new TestLog();
            using (new FakeDongle(new J1939Ecu(0x00) { Bus = (500, 1) }))
            {
                var connectionAdapter = new J1939CommunicationInterfaceFactory(500000, 1).CreateConnectionAdapter(Vocom(), log);
                var requests = new J1939FactoryRequests(connectionAdapter, null, log, new ApciArchitectureAnalyzer());
                // Runs a node read filtered to one J1939 address and returns every node the
                // responses carried.
                List<Node> Read(string address)
                {
                    var builder = (IAdapterBuilderBase)new J1939AdapterBuilderFactory().NodeReaderAdapterBuilder(requests)
                        .WithProperties(new NodePropertyMetadata(NodeProperties.Nodes))
                        .WithFilters(new List<NodeId> { new J1939Id(address) });
                    // The address claim is answered at once, so the nodes are collected from before the start.
                    var results = new Subject<IResponse>();
                    var nodes = new List<Node>();
                    // Responses that are not a J1939NodeReaderResponse fall back to an empty list
                    // and add no nodes.
                    results.Subscribe(r => nodes.AddRange((r as J1939NodeReaderResponse)?.NodeResults ?? new List<Node>()));
                    builder.WithSubscriber(results).WithProgress(new ProgressStatus());
                    Execute(((IAdapter)builder.Build()).ExecuteAsync(), out var error);
                    Assert.Null(error);
                    return nodes;
                }

                // No unit answers at address 3, so its filtered read is empty; address 0 yields
                // the engine alone.
                Assert.Empty(Read("3"));
                Assert.Equal(new J1939Id("0"), Assert.Single(Read("0")).NodeId);
                requests.CloseConnection();
            }
        }

        [Fact]
        public void J1939FaultRequestStopsWhenCancelledWhileReadingAndRunsAgainFromTheStart()
        {
            var log = new TestLog();
            var engine = new J1939Ecu(0x00) { Bus = (500, 1), ActiveDtcs = { (100, 1, 3) } };
            using (new FakeDongle(engine))
            {
                var connectionAdapter = new J1939CommunicationInterfaceFactory(500000, 1).CreateConnectionAdapter(Vocom(), log);
                var requests = new J1939FactoryRequests(connectionAdapter, null, log, new ApciArchitectureAnalyzer());
                // Taken directly from the requests object with an empty node list, so its progress
                // and completion events can be handled here.
                var request = requests.GetVehicleFaultRequest(new List<Node>());
                request.Properties = new J1939FaultRequestProperties(J1939FaultProperties.Active);
                var percentages = new List<int>();
                // This handler is attached first and stays attached; multicast events call
                // handlers in the order they were added, so it records each percentage before the
                // cancelling handler added later runs.
                request.ProgressChanged += (sender, args) => percentages.Add(args.ProgressPercentage);

                // Before the first run there is nothing to cancel.
                request.CancelAsync();
                // The synchronous run completes and records every progress step, ending at 100.
                request.Execute();
                var firstRun = percentages.ToList();
                percentages.Clear();

                // The second run of the same request is cancelled at its first progress step.
                var cancelled = new TaskCompletionSource<bool>();
                // The handler stays attached and calls CancelAsync on every report, not just the
                // first.
                request.ProgressChanged += (sender, args) => request.CancelAsync();
                request.AsyncOpCompleted += (sender, args) => cancelled.TrySetResult(args.Cancelled);
                request.ExecuteAsync(null);

                // Cancelled is true only when the completion event reports a cancelled run; the
                // second run records just one percentage, equal to the first run's first, so it
                // started over from the beginning rather than resuming.
                Assert.True(cancelled.Task.Wait(TimeSpan.FromSeconds(30)), "the fault request never completed");
                Assert.True(cancelled.Task.Result);
                Assert.Equal(100, firstRun.Last());
                Assert.Equal(firstRun.Take(1), percentages);
                requests.CloseConnection();
            }
        }

        [Fact]
        public void J1587ParameterReadEndsAtTheLicenceCheckAndTheRefusalReachesTheCaller()
        {
            var log = new TestLog();
            // No units are given to the fake, and the node read fails before any node is reported.
            using (var dongle = new FakeDongle())
            {
                var connectionAdapter = new J1587CommunicationInterfaceFactory().CreateConnectionAdapter(Vocom(), log);
                var requests = new Tea2ApciFactoryRequests(connectionAdapter, null, log, new ApciArchitectureAnalyzer(), new SetApciParametersService());
                var builders = new J1587AdapterBuilderFactory();
                var nodeReaderResults = new Subject<IResponse>();
                var nodeReader = ((IAdapterBuilderBase)builders.NodeReaderAdapterBuilder(requests).WithProperties(new NodePropertyMetadata(NodeProperties.Identify)))
                    .WithSubscriber(nodeReaderResults)
                    .WithCache(new Torronix.Apis.Cache.LocalCache())
                    .WithProgress(new ProgressStatus());
                var parameterReader = builders.ParameterReaderAdapterBuilder(requests)
                    .WithNode(new MidId("128"))
                    .WithFilters(new List<string> { "P1ABC" })
                    .WithObserver(nodeReaderResults);

                // Only the node reader runs; Execute returns its failure as error instead of
                // throwing it.
                var responses = Execute(((IAdapter)nodeReader.Build()).ExecuteAsync(), out var error);

                Assert.Empty(responses.OfType<J1587NodeReaderResponse>());
                // The refusal arrives as an ApciException whose text names ErrorLicense.
                var refusal = Assert.IsType<ApciException>(error);
                Assert.Contains("ErrorLicense", refusal.ToString());
                // No node response was published on the shared subject, and building the parameter
                // reader for MID 128 then throws WrongTypeOfNodeException.
                Assert.Throws<WrongTypeOfNodeException>(() => parameterReader.Build());
                // J1587 traffic is carried over J1708, so J1708 is the protocol the first connect
                // names.
                Assert.StartsWith("J1708", dongle.Connects.First());
                requests.CloseConnection();
            }
        }

        [Fact]
        public void J1587ParameterReadsThatFailEndTheirRawResultsWithTheSameError()
        {
            var log = new TestLog();
            using (new FakeDongle())
            {
                var connectionAdapter = new J1587CommunicationInterfaceFactory().CreateConnectionAdapter(Vocom(), log);
                var requests = new Tea2ApciFactoryRequests(connectionAdapter, null, log, new ApciArchitectureAnalyzer(), new SetApciParametersService());
                var builders = new J1587AdapterBuilderFactory();
                var nodeReaderResults = new Subject<IResponse>();
                // Each reader gets its own raw-results subject, because a subject stays ended
                // after OnError and a shared one could be checked only once.
                var vehicleRawResults = new Subject<IParameterResults>();
                var nodeRawResults = new Subject<IParameterResults>();
                // vehicleReader is given no node, while nodeReader is limited to MID 128, the node
                // pushed below.
                var vehicleReader = builders.ParameterReaderAdapterBuilder(requests)
                    .WithFilters(new List<string> { "P1ABC" })
                    .WithObserver(nodeReaderResults)
                    .WithAPCISubscription(vehicleRawResults);
                var nodeReader = builders.ParameterReaderAdapterBuilder(requests)
                    .WithNode(new MidId("128"))
                    .WithFilters(new List<string> { "P1ABC" })
                    .WithObserver(nodeReaderResults)
                    .WithAPCISubscription(nodeRawResults);
                nodeReaderResults.OnNext(new J1587NodeReaderResponse(new List<Node> { new Node(new MidId("128")) }));

                // The readers fail in the APCI driver; the parameter writers build on what the
                // readers pass to these subjects, so a failed read has to end them as well.
                foreach (var (reader, rawResults) in new[] { (vehicleReader, vehicleRawResults), (nodeReader, nodeRawResults) })
                {
                    Exception rawError = null;
                    // Records the error that ends this reader's raw results; the values themselves
                    // are ignored.
                    rawResults.Subscribe(_ => { }, e => rawError = e);
                    ((IAdapterBuilderBase)reader).WithProgress(new ProgressStatus());

                    Execute(((IAdapter)reader.Build()).ExecuteAsync(), out var error);

                    Assert.IsType<ApciException>(error);
                    // The raw results must end with the same message as the adapter's own failure.
                    Assert.Equal(error.Message, Assert.IsType<ApciException>(rawError).Message);
                }

                requests.CloseConnection();
            }
        }

        [Fact]
        public void RefusedConnectsBecomeTheAdaptersExceptionsAndAnOpenCarrierIsReusedUntilClosed()
        {
            var log = new TestLog();
            using (var dongle = new FakeDongle())
            {
                var vocom = Vocom();
                // One factory and one Vocom adapter serve all three connection attempts, so only
                // the connect return value changes between them.
                var factory = new J1939CommunicationInterfaceFactory(500000, 1);

                // ErrConnectionInUse becomes AdapterBusyException, while ErrInvalidProtocol below
                // becomes AdapterConnectionException with the error code's name in its message.
                dongle.ConnectReturnValue = (int)Torronix.ApciPlus.Error.ErrorCodes.ErrConnectionInUse;
                Assert.Throws<AdapterBusyException>(() => factory.CreateConnectionAdapter(vocom, log).GetConnectionCarrier());
                dongle.ConnectReturnValue = (int)Torronix.ApciPlus.Error.ErrorCodes.ErrInvalidProtocol;
                var refused = Assert.Throws<AdapterConnectionException>(() => factory.CreateConnectionAdapter(vocom, log).GetConnectionCarrier());
                Assert.Equal("Failed to connect: ErrInvalidProtocol", refused.Message);

                dongle.ConnectReturnValue = 0;
                var connectionAdapter = factory.CreateConnectionAdapter(vocom, log);
                var carrier = connectionAdapter.GetConnectionCarrier();
                // A second GetConnectionCarrier on an open connection returns the same carrier
                // without connecting again.
                Assert.Same(carrier, connectionAdapter.GetConnectionCarrier());
                connectionAdapter.CloseConnection();
                // A second close must not throw, and the wait below expects exactly one
                // disconnect.
                connectionAdapter.CloseConnection();

                // Three connects: the two refused attempts and the one that opened, so the
                // repeated GetConnectionCarrier added none.
                Assert.Equal(3, dongle.Connects.Count);
                Assert.All(dongle.Connects, protocol => Assert.StartsWith("J1939", protocol));
                // The disconnect may reach the dongle after CloseConnection returns, so it is
                // polled for up to 5 seconds.
                Assert.True(SpinWait.SpinUntil(() => dongle.Disconnects == 1, 5000));
                // After closing, the next GetConnectionCarrier opens a new carrier, and the final
                // close ends it.
                Assert.NotSame(carrier, connectionAdapter.GetConnectionCarrier());
                connectionAdapter.CloseConnection();
            }
        }

        [Fact]
        public void Iso15765FaultReaderBuilderRefusesHistoricalFaultsAloneAndNodesOutsideTheRequestedIds()
        {
            var log = new TestLog();
            using (new FakeDongle())
            {
                var connectionAdapter = new Iso15765CommunicationInterfaceFactory(CanId.ExternalBus, 500000, 1).CreateConnectionAdapter(Vocom(), log);
                var requests = new Tea2PlusApciFactoryRequests(connectionAdapter, null, log, new SetApciParametersService(), new ApciParameterValidationService());
                var builders = new Iso15765AdapterBuilderFactory();

                // HistoricalFaults on its own is rejected at WithFilters, before any Build.
                Assert.Throws<NotSupportedException>(() => builders.FaultReaderAdapterBuilder(requests).WithFilters(FaultReaderFilter.HistoricalFaults));

                var nodeReaderResults = new Subject<IResponse>();
                // Combined with PreviouslyActiveFaults the filter is accepted, so the failure
                // below comes from the node ids.
                var builder = builders.FaultReaderAdapterBuilder(requests)
                    .WithObserver(nodeReaderResults)
                    .WithNodeIds(new List<NodeId> { new NodeNameId("14", "1", "0"), new J1939Id("0") })
                    .WithFilters(FaultReaderFilter.PreviouslyActiveFaults | FaultReaderFilter.HistoricalFaults);
                nodeReaderResults.OnNext(new Iso15765NodeReaderResponse(new List<Node> { Tea2PlusNode(EcuAddress) }));

                // Neither requested id matches the pushed node 12/3/0, and Build throws an
                // ArgumentException with this message.
                Assert.Equal("Tea2Plus nodes are missing on fault request", Assert.Throws<ArgumentException>(() => builder.Build()).Message);
                requests.CloseConnection();
            }
        }

        [Fact]
        public void DongleAuthenticationSkipsTheDongleForNoneAndFailsForAnUnknownMethod()
        {
            var log = new TestLog();
            // No FakeDongle is started in this test, yet authentication with None completes within
            // 5 seconds.
            var none = (ICommunicationInterfaceAdapterAuthenticator)Vocom();
            // The cast gives an AuthenticationMethod value that the authentication rejects with
            // ArgumentOutOfRangeException.
            var unknown = (ICommunicationInterfaceAdapterAuthenticator)new Vocom2DongleAdapterFactory(
                new Vocom2DongleDeviceMetadata("127.0.0.1", "Vocom", "VocomIIV3", (AuthenticationMethod)99)).CreateCommunicationInterfaceAdapter();

            Assert.True(none.AuthenticateCommunicationInterface(log, null).Wait(5000));
            // The failure comes in the returned task rather than from the call itself, so Wait
            // wraps it in an AggregateException.
            var failure = Assert.Throws<AggregateException>(() => unknown.AuthenticateCommunicationInterface(log, null).Wait(5000));
            Assert.IsType<ArgumentOutOfRangeException>(failure.InnerException);
        }
    }
}
