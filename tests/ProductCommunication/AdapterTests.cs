using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Subjects;
using System.Text;
using System.Threading;
using BeldaRen.Tests.Helpers;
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
    /// The dongle listens on the fixed RP1210-over-TCP port, so these tests run alone.
    /// </summary>
    [CollectionDefinition("Vocom dongle on 127.0.0.1:27015", DisableParallelization = true)]
    public class VocomDongleCollection
    {
    }

    [Collection("Vocom dongle on 127.0.0.1:27015")]
    public class AdapterTests
    {
        private const byte EcuAddress = 0x10;
        private const byte EngineSourceAddress = 0x00;

        /// <summary>
        /// A Vocom II dongle on 127.0.0.1:27015 speaking RP1210 over TCP. Each client connection gets
        /// its protocol from ClientConnect; every message sent on it is handed to <see cref="Vehicle"/>,
        /// and whatever the vehicle answers is pushed back as ReadMessage frames.
        /// </summary>
        private sealed class Dongle : IDisposable
        {
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 27015);
            public Func<string, byte[], IEnumerable<byte[]>> Vehicle = (protocol, message) => Enumerable.Empty<byte[]>();
            public int ConnectReturnValue;
            public readonly ConcurrentQueue<string> Connects = new ConcurrentQueue<string>();
            public readonly ConcurrentQueue<byte[]> Messages = new ConcurrentQueue<byte[]>();
            public int Disconnects;

            public Dongle()
            {
                // Another test run on this machine may hold the port for a while: wait for it.
                for (var waited = System.Diagnostics.Stopwatch.StartNew(); ; Thread.Sleep(200))
                {
                    try
                    {
                        listener.Start();
                        break;
                    }
                    catch (SocketException e) when (e.SocketErrorCode == SocketError.AddressAlreadyInUse && waited.Elapsed < TimeSpan.FromMinutes(2))
                    {
                    }
                }

                new Thread(Accept) { IsBackground = true }.Start();
            }

            private void Accept()
            {
                try
                {
                    while (true)
                    {
                        var client = listener.AcceptTcpClient();
                        new Thread(() => Serve(client)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException)
                {
                }
            }

            private void Serve(TcpClient client)
            {
                using (client)
                {
                    var stream = client.GetStream();
                    string protocol = null;
                    try
                    {
                        while (true)
                        {
                            var header = Read(stream, 10);
                            int length = (header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3];
                            int id = (header[4] << 8) | header[5];
                            int command = header[9];
                            var payload = Read(stream, length - 10);
                            switch (command)
                            {
                                case 1:
                                    protocol = Encoding.ASCII.GetString(payload, 2, payload.Length - 2);
                                    Connects.Enqueue(protocol);
                                    Write(stream, id, 1, 0, 0, (byte)(ConnectReturnValue >> 8), (byte)ConnectReturnValue);
                                    break;
                                case 2:
                                    Interlocked.Increment(ref Disconnects);
                                    Write(stream, id, 2);
                                    return;
                                case 3:
                                    Messages.Enqueue(payload);
                                    foreach (var answer in Vehicle(protocol, payload))
                                    {
                                        Write(stream, id, 4, answer);
                                    }

                                    break;
                                case 6:
                                    Write(stream, id, 6, new byte[] { 0, 0, 0, 0 }.Concat(payload.Skip(2)).ToArray());
                                    break;
                                case 7:
                                    Write(stream, id, 7, new byte[64]);
                                    break;
                                default:
                                    Write(stream, id, command);
                                    break;
                            }
                        }
                    }
                    catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is EndOfStreamException)
                    {
                    }
                }
            }

            private static byte[] Read(Stream stream, int count)
            {
                var buffer = new byte[count];
                for (int offset = 0; offset < count;)
                {
                    int read = stream.Read(buffer, offset, count - offset);
                    if (read == 0) throw new EndOfStreamException();
                    offset += read;
                }

                return buffer;
            }

            private static void Write(Stream stream, int id, int command, params byte[] payload)
            {
                int length = 10 + payload.Length;
                var frame = new byte[] { (byte)(length >> 24), (byte)(length >> 16), (byte)(length >> 8), (byte)length, (byte)(id >> 8), (byte)id, 0, 0, 0, (byte)command }
                    .Concat(payload).ToArray();
                lock (stream)
                {
                    stream.Write(frame, 0, frame.Length);
                }
            }

            public void Dispose()
            {
                listener.Stop();
            }
        }

        /// <summary>
        /// A UDS ECU at <see cref="EcuAddress"/> on 29-bit normal fixed addressing (0x18DA TA SA), in
        /// single frames. ReadDTCInformation by status mask lists the stored DTCs whose status has a
        /// bit of the requested mask; sub-functions it does not hold and services it does not know
        /// are refused.
        /// </summary>
        private static IEnumerable<byte[]> UdsEcu(byte[] message, Dictionary<uint, byte> storedDtcs)
        {
            uint canId = (uint)((message[1] << 24) | (message[2] << 16) | (message[3] << 8) | message[4]);
            byte target = (byte)(canId >> 8), source = (byte)canId;
            if ((canId & 0xFFFF0000) != 0x18DA0000 || target != EcuAddress || (message[5] & 0xF0) != 0)
            {
                yield break;
            }

            var request = message.Skip(6).Take(message[5] & 0x0F).ToArray();
            byte[] response;
            if (request[0] == 0x19 && request[1] == 0x02)
            {
                response = new byte[] { 0x59, 0x02, 0xFF }
                    .Concat(storedDtcs.Where(d => (d.Value & request[2]) != 0)
                        .SelectMany(d => new[] { (byte)(d.Key >> 16), (byte)(d.Key >> 8), (byte)d.Key, d.Value }))
                    .ToArray();
                if (response.Length > 7)
                {
                    response = new byte[] { 0x7F, 0x19, 0x14 };
                }
            }
            else
            {
                response = new byte[] { 0x7F, request[0], request[0] == 0x19 ? (byte)0x12 : (byte)0x11 };
            }

            uint replyId = 0x18DA0000 | ((uint)source << 8) | target;
            yield return new byte[] { 0, 0, 0, 1, 0, 1, (byte)(replyId >> 24), (byte)(replyId >> 16), (byte)(replyId >> 8), (byte)replyId, (byte)response.Length }
                .Concat(response).ToArray();
        }

        /// <summary>
        /// A J1939 engine ECU at source address 0: answers a request for DM1 with its lamps and the
        /// given DTCs (SPN, FMI, occurrence count), DM29 with zero regulated DTC counts, and refuses
        /// every other requested PGN with a NACK.
        /// </summary>
        private static IEnumerable<byte[]> J1939Ecu(byte[] message, IEnumerable<(int Spn, byte Fmi, byte Count)> activeDtcs)
        {
            int pgn = message[0] | (message[1] << 8) | (message[2] << 16);
            byte requester = message[4], destination = message[5];
            if (pgn != 0xEA00 || (destination != 0xFF && destination != EngineSourceAddress))
            {
                yield break;
            }

            int requested = message[6] | (message[7] << 8) | (message[8] << 16);
            int answerPgn = requested;
            byte[] data;
            if (requested == 0xFECA)
            {
                data = new byte[] { 0x40, 0xFF }
                    .Concat(activeDtcs.SelectMany(d => new[] { (byte)d.Spn, (byte)(d.Spn >> 8), (byte)(((d.Spn >> 16) << 5) | d.Fmi), d.Count }))
                    .ToArray();
            }
            else if (requested == 0x9E00)
            {
                data = new byte[] { 0, 0, 0, 0, 0, 0, 0xFF, 0xFF };
            }
            else
            {
                answerPgn = 0xE800;
                data = new byte[] { 0x01, 0xFF, 0xFF, 0xFF, requester, (byte)requested, (byte)(requested >> 8), (byte)(requested >> 16) };
            }

            yield return new byte[] { 0, 0, 0, 1, (byte)answerPgn, (byte)(answerPgn >> 8), (byte)(answerPgn >> 16), 6, EngineSourceAddress, requester }
                .Concat(data).ToArray();
        }

        /// <summary>
        /// The dongle's communication interface as the scheduler gets it from the app's device
        /// metadata (no authentication), with the socket factory the app installs.
        /// </summary>
        private static ICommunicationInterfaceAdapter Vocom()
        {
            Torronix.Vocom2Rp1210Client.Architecture.NetFactory = new Torronix.Vocom2Rp1210Client.Droid.NetFactory();
            var metadata = new Vocom2DongleDeviceMetadata("127.0.0.1", "Vocom", "VocomIIV3", AuthenticationMethod.None);
            return new Vocom2DongleAdapterFactory(metadata).CreateCommunicationInterfaceAdapter();
        }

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
            var node = new Node(new NodeNameId("12", "3", "0")) { PhysicalAddress = physicalAddress };
            node.AddModule(new Tea2PlusModule(ModuleType.Msw, "23456789"));
            return node;
        }

        [Fact]
        public void Iso15765FaultReadTurnsTheEcusDtcReplyIntoFaultsOfTheKnownNode()
        {
            var log = new TestLog();
            var storedDtcs = new Dictionary<uint, byte> { { 0xC1F3A2, 0x09 }, { 0x012345, 0x04 } };
            using (var dongle = new Dongle { Vehicle = (protocol, message) => protocol.StartsWith("ISO15765") ? UdsEcu(message, storedDtcs) : Enumerable.Empty<byte[]>() })
            {
                var connectionAdapter = new Iso15765CommunicationInterfaceFactory(CanId.ExternalBus, 500000, 1).CreateConnectionAdapter(Vocom(), log);
                var requests = new Tea2PlusApciFactoryRequests(connectionAdapter, null, log, new SetApciParametersService(), new ApciParameterValidationService());
                var nodeReaderResults = new Subject<IResponse>();
                var builder = new Iso15765AdapterBuilderFactory().FaultReaderAdapterBuilder(requests)
                    .WithObserver(nodeReaderResults)
                    .WithNodeIds(new List<NodeId>())
                    .WithFilters(FaultReaderFilter.ActiveFaults | FaultReaderFilter.PreviouslyActiveFaults);
                ((IAdapterBuilderBase)builder).WithProgress(new ProgressStatus());
                nodeReaderResults.OnNext(new Iso15765NodeReaderResponse(new List<Node> { Tea2PlusNode(EcuAddress) }));

                var adapter = (IFaultReaderAdapter)builder.Build();
                var responses = Execute(adapter.ExecuteAsync(), out var error);
                requests.CloseConnection();

                Assert.Null(error);
                var fault = Assert.Single(responses.OfType<Iso15765FaultReaderResponse>().SelectMany(r => r.FaultResults));
                Assert.Equal(new NodeNameId("12", "3", "0"), fault.NodeId);
                var identifier = Assert.IsType<Tea2PlusFaultIdentifier>(fault.Identifier);
                Assert.Equal(new byte[] { 0xC1, 0xF3, 0xA2 }, new[] { identifier.HighByte, identifier.MiddleByte, identifier.FailureTypeByte });
                Assert.Contains(dongle.Messages, m => m.Skip(5).Take(4).SequenceEqual(new byte[] { 0x03, 0x19, 0x02, 0x09 }));
                Assert.StartsWith("ISO15765", dongle.Connects.First());
            }
        }

        [Fact]
        public void J1939Dm1OfTheEngineBecomesActiveFaultsWithSpnAndFmi()
        {
            var log = new TestLog();
            var activeDtcs = new[] { (Spn: 100, Fmi: (byte)1, Count: (byte)3), (Spn: 0xBEEF, Fmi: (byte)18, Count: (byte)1) };
            using (var dongle = new Dongle { Vehicle = (protocol, message) => protocol.StartsWith("J1939") ? J1939Ecu(message, activeDtcs) : Enumerable.Empty<byte[]>() })
            {
                var connectionAdapter = new J1939CommunicationInterfaceFactory(500000, 1).CreateConnectionAdapter(Vocom(), log);
                var requests = new J1939FactoryRequests(connectionAdapter, null, log, new ApciArchitectureAnalyzer());
                var nodeReaderResults = new Subject<IResponse>();
                var builder = new J1939AdapterBuilderFactory().FaultReaderAdapterBuilder(requests)
                    .WithNodeIds(new List<NodeId>())
                    .WithObserver(nodeReaderResults)
                    .WithFilters(FaultReaderFilter.All);
                ((IAdapterBuilderBase)builder).WithProgress(new ProgressStatus());
                nodeReaderResults.OnNext(new J1939NodeReaderResponse(new List<Node> { new Node(new J1939Id("0")) }));

                var adapter = (IFaultReaderAdapter)builder.Build();
                var responses = Execute(adapter.ExecuteAsync(), out var error);
                requests.CloseConnection();

                Assert.Null(error);
                // Collected as the fault list page collects them: every response's faults in one list.
                var faults = responses.OfType<J1939FaultReaderResponse>().SelectMany(r => r.FaultResults).ToList();
                Assert.Equal(new[] { (100, 1), (0xBEEF, 18) }, faults.Select(f => ((int)((J1939FaultIdentifier)f.Identifier).Spn, (int)((J1939FaultIdentifier)f.Identifier).Fmi)).ToArray());
                Assert.All(faults, f => Assert.Equal(new J1939Id("0"), f.NodeId));
                Assert.All(faults, f => Assert.True(((J1939FaultStatus)f.FaultStatus).IsActive));
                Assert.StartsWith("J1939", dongle.Connects.First());
            }
        }

        [Fact]
        public void J1587ParameterReadEndsAtTheLicenceCheckAndTheRefusalReachesTheCaller()
        {
            var log = new TestLog();
            using (var dongle = new Dongle())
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

                var responses = Execute(((IAdapter)nodeReader.Build()).ExecuteAsync(), out var error);

                Assert.Empty(responses.OfType<J1587NodeReaderResponse>());
                var refusal = Assert.IsType<ApciException>(error);
                Assert.Contains("ErrorLicense", refusal.ToString());
                Assert.Throws<WrongTypeOfNodeException>(() => parameterReader.Build());
                Assert.StartsWith("J1708", dongle.Connects.First());
                requests.CloseConnection();
            }
        }

        [Fact]
        public void RefusedConnectsBecomeTheAdaptersExceptionsAndAnOpenCarrierIsReusedUntilClosed()
        {
            var log = new TestLog();
            using (var dongle = new Dongle())
            {
                var vocom = Vocom();
                var factory = new J1939CommunicationInterfaceFactory(500000, 1);

                dongle.ConnectReturnValue = (int)Torronix.ApciPlus.Error.ErrorCodes.ErrConnectionInUse;
                Assert.Throws<AdapterBusyException>(() => factory.CreateConnectionAdapter(vocom, log).GetConnectionCarrier());
                dongle.ConnectReturnValue = (int)Torronix.ApciPlus.Error.ErrorCodes.ErrInvalidProtocol;
                var refused = Assert.Throws<AdapterConnectionException>(() => factory.CreateConnectionAdapter(vocom, log).GetConnectionCarrier());
                Assert.Equal("Failed to connect: ErrInvalidProtocol", refused.Message);

                dongle.ConnectReturnValue = 0;
                var connectionAdapter = factory.CreateConnectionAdapter(vocom, log);
                var carrier = connectionAdapter.GetConnectionCarrier();
                Assert.Same(carrier, connectionAdapter.GetConnectionCarrier());
                connectionAdapter.CloseConnection();
                connectionAdapter.CloseConnection();

                Assert.Equal(3, dongle.Connects.Count);
                Assert.All(dongle.Connects, protocol => Assert.StartsWith("J1939", protocol));
                Assert.True(SpinWait.SpinUntil(() => dongle.Disconnects == 1, 5000));
                Assert.NotSame(carrier, connectionAdapter.GetConnectionCarrier());
                connectionAdapter.CloseConnection();
            }
        }

        [Fact]
        public void Iso15765FaultReaderBuilderRefusesHistoricalFaultsAloneAndNodesOutsideTheRequestedIds()
        {
            var log = new TestLog();
            using (new Dongle())
            {
                var connectionAdapter = new Iso15765CommunicationInterfaceFactory(CanId.ExternalBus, 500000, 1).CreateConnectionAdapter(Vocom(), log);
                var requests = new Tea2PlusApciFactoryRequests(connectionAdapter, null, log, new SetApciParametersService(), new ApciParameterValidationService());
                var builders = new Iso15765AdapterBuilderFactory();

                Assert.Throws<NotSupportedException>(() => builders.FaultReaderAdapterBuilder(requests).WithFilters(FaultReaderFilter.HistoricalFaults));

                var nodeReaderResults = new Subject<IResponse>();
                var builder = builders.FaultReaderAdapterBuilder(requests)
                    .WithObserver(nodeReaderResults)
                    .WithNodeIds(new List<NodeId> { new NodeNameId("14", "1", "0"), new J1939Id("0") })
                    .WithFilters(FaultReaderFilter.PreviouslyActiveFaults | FaultReaderFilter.HistoricalFaults);
                nodeReaderResults.OnNext(new Iso15765NodeReaderResponse(new List<Node> { Tea2PlusNode(EcuAddress) }));

                Assert.Equal("Tea2Plus nodes are missing on fault request", Assert.Throws<ArgumentException>(() => builder.Build()).Message);
                requests.CloseConnection();
            }
        }

        [Fact]
        public void DongleAuthenticationSkipsTheDongleForNoneAndFailsForAnUnknownMethod()
        {
            var log = new TestLog();
            var none = (ICommunicationInterfaceAdapterAuthenticator)Vocom();
            var unknown = (ICommunicationInterfaceAdapterAuthenticator)new Vocom2DongleAdapterFactory(
                new Vocom2DongleDeviceMetadata("127.0.0.1", "Vocom", "VocomIIV3", (AuthenticationMethod)99)).CreateCommunicationInterfaceAdapter();

            Assert.True(none.AuthenticateCommunicationInterface(log, null).Wait(5000));
            var failure = Assert.Throws<AggregateException>(() => unknown.AuthenticateCommunicationInterface(log, null).Wait(5000));
            Assert.IsType<ArgumentOutOfRangeException>(failure.InnerException);
        }
    }
}
