using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Torronix.Vocom2Rp1210Client;
using Xunit;

namespace BeldaRen.Tests.Scheduler
{
    /// <summary>
    /// The dongle tests open one at a time: the Vocom client reaches it on the fixed port 27015.
    /// </summary>
    [CollectionDefinition("Dongle", DisableParallelization = true)]
    public class DongleCollection
    {
    }

    /// <summary>
    /// A Vocom II dongle on 127.0.0.1:27015 (RP1210 over TCP, no TLS) with one UDS control unit on
    /// the external CAN bus (normal fixed addressing, base 0x18DA) at 500 kbit/s on channel 1. The
    /// control unit does ISO 15765-2 itself and computes each answer from the request.
    /// </summary>
    internal sealed class FakeVehicle : IDisposable
    {
        public const byte EcuAddress = 0x10;

        private readonly TcpListener listener = new TcpListener(System.Net.IPAddress.Loopback, 27015);
        private readonly List<TcpClient> connections = new List<TcpClient>();
        private volatile bool stopped;

        public readonly ConcurrentQueue<byte[]> UdsRequests = new ConcurrentQueue<byte[]>();
        public readonly ConcurrentDictionary<ushort, byte[]> Dids = new ConcurrentDictionary<ushort, byte[]>();
        public readonly List<Tuple<uint, byte>> Dtcs = new List<Tuple<uint, byte>>();

        public FakeVehicle()
        {
            Architecture.NetFactory = new Torronix.Vocom2Rp1210Client.Droid.NetFactory();
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        private void Accept()
        {
            while (!stopped)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }

                lock (connections)
                {
                    connections.Add(client);
                }

                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// One RP1210 client per TCP connection.
        /// </summary>
        private void Serve(TcpClient client)
        {
            var stream = client.GetStream();
            var writeLock = new object();
            string protocol = string.Empty;
            CanLink link = null;
            Action<byte[]> write = bytes =>
            {
                lock (writeLock)
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            };

            try
            {
                while (!stopped)
                {
                    byte[] frame = ReadFrame(stream);
                    int id = (frame[4] << 8) | frame[5];
                    var command = (Rp1210StreamCommand)((frame[6] << 24) | (frame[7] << 16) | (frame[8] << 8) | frame[9]);
                    switch (command)
                    {
                        case Rp1210StreamCommand.ClientConnect:
                            protocol = Encoding.ASCII.GetString(frame, 12, frame.Length - 12);
                            if (protocol.StartsWith("ISO15765") && protocol.Contains("Baud=500") && !protocol.Contains("Channel=2"))
                            {
                                link = new CanLink(this, (canId, data) =>
                                {
                                    var message = new byte[] { 0, 0, 0, 0, 0, 1, (byte)(canId >> 24), (byte)(canId >> 16), (byte)(canId >> 8), (byte)canId }.Concat(data).ToArray();
                                    write(new ReadMessageReturn(id, message).GetMessageBytes());
                                });
                            }

                            write(new ClientConnectReturn(id, 0).GetMessageBytes());
                            break;
                        case Rp1210StreamCommand.ClientDisconnect:
                            write(new byte[] { 0, 0, 0, 10, (byte)(id >> 8), (byte)id, 0, 0, 0, 2 });
                            return;
                        case Rp1210StreamCommand.SendCommand:
                            write(new SendCommandReturn(id, 0, frame.Skip(12).ToArray()).GetMessageBytes());
                            break;
                        case Rp1210StreamCommand.ReadDetailedVersion:
                            write(new ReadDetailedVersionReturn(id, "3.1").GetMessageBytes());
                            break;
                        case Rp1210StreamCommand.GetHardwareStatus:
                            write(new GetHardwareStatusReturn(id, new byte[16]).GetMessageBytes());
                            break;
                        case Rp1210StreamCommand.SendMessage:
                            // [CAN type][identifier, 4 bytes][data]
                            if (link != null && frame.Length >= 15)
                            {
                                uint canId = (uint)((frame[11] << 24) | (frame[12] << 16) | (frame[13] << 8) | frame[14]);
                                link.Receive(canId, frame.Skip(15).ToArray());
                            }

                            break;
                    }
                }
            }
            catch (Exception)
            {
                // The tester closed the connection.
            }
        }

        private static byte[] ReadFrame(Stream stream)
        {
            var header = new byte[4];
            ReadExactly(stream, header, 0, 4);
            int length = (header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3];
            var frame = new byte[length];
            Array.Copy(header, frame, 4);
            ReadExactly(stream, frame, 4, length - 4);
            return frame;
        }

        private static void ReadExactly(Stream stream, byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int read = stream.Read(buffer, offset, count);
                if (read == 0) throw new EndOfStreamException();
                offset += read;
                count -= read;
            }
        }

        /// <summary>
        /// The control unit's answer to one UDS request; null for no answer.
        /// </summary>
        private byte[] Answer(byte[] request, bool functional)
        {
            UdsRequests.Enqueue(request);
            byte service = request[0];
            switch (service)
            {
                case 0x3E:
                    return (request[1] & 0x80) != 0 ? null : new byte[] { 0x7E, request[1] };
                case 0x10:
                    return new byte[] { 0x50, request[1], 0x00, 0x32, 0x01, 0xF4 };
                case 0x11:
                    return new byte[] { 0x51, request[1] };
                case 0x22:
                {
                    var answer = new List<byte> { 0x62 };
                    for (int i = 1; i + 1 < request.Length; i += 2)
                    {
                        ushort did = (ushort)((request[i] << 8) | request[i + 1]);
                        if (!Dids.TryGetValue(did, out var data))
                        {
                            return functional ? null : new byte[] { 0x7F, 0x22, 0x31 };
                        }

                        answer.Add(request[i]);
                        answer.Add(request[i + 1]);
                        answer.AddRange(data);
                    }

                    return answer.ToArray();
                }
                case 0x2E:
                {
                    ushort did = (ushort)((request[1] << 8) | request[2]);
                    Dids[did] = request.Skip(3).ToArray();
                    return new byte[] { 0x6E, request[1], request[2] };
                }
                case 0x19:
                {
                    // Report DTCs by status mask: each DTC whose status has a bit of the mask.
                    if (request[1] != 0x02)
                    {
                        return new byte[] { 0x7F, 0x19, 0x12 };
                    }

                    var answer = new List<byte> { 0x59, 0x02, 0xFF };
                    lock (Dtcs)
                    {
                        foreach (var dtc in Dtcs.Where(d => (d.Item2 & request[2]) != 0))
                        {
                            answer.AddRange(new[] { (byte)(dtc.Item1 >> 16), (byte)(dtc.Item1 >> 8), (byte)dtc.Item1, dtc.Item2 });
                        }
                    }

                    return answer.ToArray();
                }
                case 0x14:
                    lock (Dtcs)
                    {
                        Dtcs.Clear();
                    }

                    return new byte[] { 0x54 };
                default:
                    return functional ? null : new byte[] { 0x7F, service, 0x11 };
            }
        }

        public void Dispose()
        {
            stopped = true;
            listener.Stop();
            lock (connections)
            {
                connections.ForEach(c => c.Close());
            }
        }

        /// <summary>
        /// The control unit's ISO 15765-2 end on one CAN connection of the dongle.
        /// </summary>
        private sealed class CanLink
        {
            private readonly FakeVehicle vehicle;
            private readonly Action<uint, byte[]> send;
            private readonly AutoResetEvent flowControl = new AutoResetEvent(false);
            private List<byte> reception;
            private int expected;
            private bool receptionFunctional;

            public CanLink(FakeVehicle vehicle, Action<uint, byte[]> send)
            {
                this.vehicle = vehicle;
                this.send = send;
            }

            public void Receive(uint canId, byte[] data)
            {
                if ((canId & 0xFFFE0000) != 0x18DA0000 || data.Length == 0)
                {
                    return;
                }

                bool functional = (canId & 0x10000) != 0;
                byte target = (byte)(canId >> 8);
                byte tester = (byte)canId;
                if (!functional && target != EcuAddress)
                {
                    return;
                }

                uint replyId = 0x18DA0000u | ((uint)tester << 8) | EcuAddress;
                switch (data[0] >> 4)
                {
                    case 0:
                        Handle(data.Skip(1).Take(data[0] & 0x0F).ToArray(), functional, replyId);
                        break;
                    case 1:
                        expected = ((data[0] & 0x0F) << 8) | data[1];
                        reception = data.Skip(2).ToList();
                        receptionFunctional = functional;
                        send(replyId, new byte[] { 0x30, 0x00, 0x00, 0, 0, 0, 0, 0 });
                        break;
                    case 2:
                        if (reception != null)
                        {
                            reception.AddRange(data.Skip(1));
                            if (reception.Count >= expected)
                            {
                                var request = reception.Take(expected).ToArray();
                                reception = null;
                                Handle(request, receptionFunctional, replyId);
                            }
                        }

                        break;
                    case 3:
                        flowControl.Set();
                        break;
                }
            }

            private void Handle(byte[] request, bool functional, uint replyId)
            {
                if (request.Length == 0)
                {
                    return;
                }

                Task.Run(() =>
                {
                    byte[] answer = vehicle.Answer(request, functional);
                    if (answer == null)
                    {
                        return;
                    }

                    if (answer.Length <= 7)
                    {
                        send(replyId, new[] { (byte)answer.Length }.Concat(answer).Concat(new byte[7 - answer.Length]).ToArray());
                        return;
                    }

                    send(replyId, new[] { (byte)(0x10 | (answer.Length >> 8)), (byte)answer.Length }.Concat(answer.Take(6)).ToArray());
                    if (!flowControl.WaitOne(2000))
                    {
                        return;
                    }

                    byte sequence = 1;
                    for (int offset = 6; offset < answer.Length; offset += 7, sequence++)
                    {
                        var chunk = answer.Skip(offset).Take(7).ToArray();
                        send(replyId, new[] { (byte)(0x20 | (sequence & 0x0F)) }.Concat(chunk).Concat(new byte[7 - chunk.Length]).ToArray());
                    }
                });
            }
        }
    }
}
