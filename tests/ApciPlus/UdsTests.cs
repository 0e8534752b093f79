using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler;
using Torronix.ApciPlus.Tea2Plus.Tasks;
using Torronix.ApciPlus.Utilities;
using Xunit;
using NetResult = Torronix.ApciPlus.Communication.Iso15765.NetworkLayer.Result;
using Rdbi = Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.ReadDataByIdentifier;
using Iso14229 = Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Wmba = Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.WriteMemoryByAddress;

namespace BeldaRen.Tests.ApciPlus
{
    public class UdsTests
    {
        /// <summary>
        /// A network layer whose ECU answers each request with what <see cref="Answer"/> makes of it.
        /// </summary>
        internal class EcuNetworkLayer : ICommunicationServices, IUSData, IUSDataFF
        {
            public Func<AI, byte[], byte[]> Answer;
            public readonly ConcurrentQueue<byte[]> Requests = new ConcurrentQueue<byte[]>();

            public bool IsConnected => true;
            public IUSData USData => this;
            public IUSDataFF USDataFF => this;
            public int MaxMessageLength => 4095;
            public event USData.IndicationDelegate Indication;
            public event USData.ConfirmDelegate Confirm;
            event USDataFF.IndicationDelegate IUSDataFF.Indication { add { } remove { } }

            public void Request(MessageType messageType, AI ai, byte[] messageData, uint length)
            {
                var request = messageData.Take((int)length).ToArray();
                Requests.Enqueue(request);
                Task.Run(() =>
                {
                    Confirm?.Invoke(messageType, ai, NetResult.Ok, 0, null);
                    var reply = Answer(ai, request);
                    if (reply != null) Indication?.Invoke(messageType, new AI(ai.TA, ai.SA, TAType.Physical), reply, (uint)reply.Length, NetResult.Ok, 0);
                });
            }
        }

        [Fact]
        public void ReadDataByIdentifierSendsTheRequestAndParsesPositiveAndNegativeResponses()
        {
            var ecu = new EcuNetworkLayer
            {
                Answer = (ai, request) => request[1] == 0xF1 && request[2] == 0x90
                    ? new byte[] { 0x62, 0xF1, 0x90, 0x41, 0x42 }
                    : new byte[] { 0x7F, 0x22, 0x31 }
            };
            var coordinator = TorronixCoordinator.GetInstace(ecu);
            var service = new ReadDataByIdentifier(coordinator);
            var confirms = new BlockingCollection<BaseConfirmParams>();
            ((IServiceBase)service).Confirm += confirms.Add;
            var ai = new AI(0xF2, 0x10, TAType.Physical);

            service.Request(new Rdbi.RequestParams { AddressInfo = ai, DataIdentifier = new ushort[] { 0xF190 } });
            Assert.True(confirms.TryTake(out var positive, 5000));
            service.Request(new Rdbi.RequestParams { AddressInfo = ai, DataIdentifier = new ushort[] { 0xF18C } });
            Assert.True(confirms.TryTake(out var negative, 5000));

            Assert.Equal(new byte[] { 0x22, 0xF1, 0x90 }, ecu.Requests.First());
            Assert.Equal(new byte[] { 0xF1, 0x90, 0x41, 0x42 }, Assert.IsType<Rdbi.ConfirmParams>(positive).DataRecord);
            var nrc = Assert.IsType<NegativeConfirmParams>(negative);
            Assert.Equal(Torronix.ApciPlus.Communication.ApplicationLayerBase.Result.Negative, nrc.Result);
            Assert.Equal(0x31, nrc.responseCode);
        }

        [Fact]
        public void AFaultReplyOfAReportTypeWithNoParserIsAFormatErrorNotAnEmptyConfirm()
        {
            // reportDTCExtDataRecordByRecordNumber (0x16) for record 0x01, answered with one fault and its record.
            var ecu = new EcuNetworkLayer { Answer = (ai, request) => new byte[] { 0x59, 0x16, 0x01, 0x12, 0x34, 0x56, 0x09, 0x05 } };
            var services = new DiagnosticServices(ecu, null);
            var confirms = new BlockingCollection<BaseConfirmParams>();
            var reqConfirms = new BlockingCollection<ReqConfirmParams>();
            services.ReadDTCInformation.Confirm += confirms.Add;
            services.ReadDTCInformation.ReqConfirm += reqConfirms.Add;

            services.ReadDTCInformation.Request(new Iso14229.ReadDTCInformation.RequestByStatusMask((Iso14229.ReadDTCSubfunction)0x16) { AddressInfo = new AI(0xF2, 0x10, TAType.Physical), DTCStatusMask = (Iso14229.DtcStatusByte)0x01 });

            Assert.True(reqConfirms.TryTake(out var sent, 5000));
            Assert.Equal(Torronix.ApciPlus.Communication.ApplicationLayerBase.Result.Positive, sent.Result);
            Assert.True(reqConfirms.TryTake(out var failed, 5000));
            Assert.Equal(Torronix.ApciPlus.Communication.ApplicationLayerBase.Result.Negative, failed.Result);
            Assert.Empty(confirms);
        }

        [Fact]
        public void AWriteMemoryRequestSentAgainWithALargerAddressCarriesTheWholeAddress()
        {
            var ecu = new EcuNetworkLayer { Answer = (ai, request) => new byte[] { 0x7D }.Concat(request.Skip(1).Take(request.Length - 3)).ToArray() };
            var services = new DiagnosticServices(ecu, null);
            var confirms = new BlockingCollection<BaseConfirmParams>();
            services.WriteMemoryByAddress.Confirm += confirms.Add;
            var write = new Wmba.RequestParams { AddressInfo = new AI(0xF2, 0x10, TAType.Physical), Address = 0x1234, Size = 2, DataRecord = new byte[] { 0xAA, 0xBB } };

            services.WriteMemoryByAddress.Request(write);
            Assert.True(confirms.TryTake(out _, 5000));
            write.Address = 0x123456;
            services.WriteMemoryByAddress.Request(write);
            Assert.True(confirms.TryTake(out var second, 5000));

            Assert.Equal(new byte[] { 0x3D, 0x13, 0x12, 0x34, 0x56, 0x02, 0xAA, 0xBB }, ecu.Requests.Last());
            Assert.Equal(0x123456UL, Assert.IsType<Wmba.ConfirmParams>(second).Address);
        }

        [Fact]
        public void APhysicalReadStartedWhileAnotherNodesRequestIsOnItsWayIsSentAgain()
        {
            var ecu = new EcuNetworkLayer { Answer = (ai, request) => new byte[] { 0x62, request[1], request[2], (byte)ai.TA } };
            var services = new DiagnosticServices(ecu, null);
            var read = new ReadDataByIdentifierTask(services, 0xF2, 0x00, TAType.Physical, new ushort[] { 0x0170 }, 0);
            var driver = new TaskDriver(read);
            Task reading = null;

            // Node 0x3D's read has taken the network layer's request slot and is not yet sent when node 0x00's read starts.
            services.ReadDataByIdentifier.Request(new Rdbi.RequestParams { AddressInfo = new AI(0xF2, 0x3D, TAType.Physical), DataIdentifier = new ushort[] { 0xD105 } },
                () => (reading = Task.Run(driver.Execute)).Wait(100));

            Assert.True(reading.Wait(5000));
            Assert.Equal(Torronix.ApciPlus.Architecture.Tasks.TaskState.Completed, read.State);
            Assert.Equal(new byte[] { 0x01, 0x70, 0x00 }, read.SinglePositiveConfirm.DataRecord);
        }

        [Fact]
        public void AReadSentAgainAfterNoAnswerLeavesTheRequestSlotToTheNodeThatHoldsIt()
        {
            // Node 0x10 answers only the second time it is asked.
            int askedNode10 = 0;
            var ecu = new EcuNetworkLayer { Answer = (ai, request) => ai.TA == 0x10 && Interlocked.Increment(ref askedNode10) == 1 ? null : new byte[] { 0x62, request[1], request[2], 0x01 } };
            var services = new DiagnosticServices(ecu, null);
            var confirms = new BlockingCollection<BaseConfirmParams>();
            services.ReadDataByIdentifier.Confirm += confirms.Add;
            Exception third = null;

            services.ReadDataByIdentifier.Request(new Rdbi.RequestParams { AddressInfo = new AI(0xF2, 0x10, TAType.Physical), DataIdentifier = new ushort[] { 0xF190 } });
            // Node 0x3D's read holds the request slot, not yet sent, while node 0x10's read is sent again after P2 and answered.
            services.ReadDataByIdentifier.Request(new Rdbi.RequestParams { AddressInfo = new AI(0xF2, 0x3D, TAType.Physical), DataIdentifier = new ushort[] { 0xD105 } }, () =>
            {
                Assert.True(confirms.TryTake(out _, 5000));
                third = Record.Exception(() => services.ReadDataByIdentifier.Request(new Rdbi.RequestParams { AddressInfo = new AI(0xF2, 0x11, TAType.Physical), DataIdentifier = new ushort[] { 0xF190 } }));
            });

            Assert.IsType<CommunicationChannelAccessRefusedException>(third);
            Assert.True(confirms.TryTake(out _, 5000));
            Assert.Equal(3, ecu.Requests.Count);
        }
    }
}
