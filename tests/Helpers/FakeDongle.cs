/*
 * Runs a device server on a fixed loopback port for tests to connect to. The constructor binds the
 * port and starts an accept thread, and each connection gets its own thread running Serve. Serve
 * reads length-prefixed RP1210 frames and routes SendMessage payloads either through per-unit
 * IsoTpLink objects to UdsEcu units or directly to J1939Ecu units. The serve thread, the J1939
 * broadcast task and the ISO-TP answer tasks all write to one connection's stream, so every reply
 * goes out under a lock on that stream. Tests read back what happened through the public queues
 * and counters and change unit state directly. Dispose stops the listener and closes all
 * connections, which ends the threads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Torronix.Vocom2Rp1210Client;
using Xunit;

namespace BeldaRen.Tests.Helpers
{
    /// <summary>
    /// Every test that binds or reaches the dongle port 127.0.0.1:27015 runs in this collection, one at a time.
    /// </summary>
    [CollectionDefinition(FakeDongle.Collection, DisableParallelization = true)]
    public class FakeDongleCollection
    {
    }

    /// <summary>
    /// A Vocom II dongle on 127.0.0.1:27015 speaking RP1210 over TCP (no TLS). ISO 15765 connections at
    /// 500 kbit/s on channel 1 reach the UDS control units (29-bit normal fixed addressing, 0x18DA TA SA),
    /// each doing ISO 15765-2 itself; J1939 connections reach the J1939 control units, the dongle handing
    /// whole messages as RP1210 does. Every answer is computed from the request and the units' state.
    /// </summary>
    internal sealed class FakeDongle : IDisposable
    {
        /// <summary>
        /// This name ties the collection definition above to the tests that use the port, so xUnit
        /// runs them one after another.
        /// </summary>
        public const string Collection = "Dongle on 127.0.0.1:27015";

        private readonly TcpListener listener = new TcpListener(System.Net.IPAddress.Loopback, 27015);
        /// <summary>
        /// Kept only so Dispose can close each connection and end its Serve thread.
        /// </summary>
        private readonly List<TcpClient> clients = new List<TcpClient>();

        public readonly List<UdsEcu> UdsEcus = new List<UdsEcu>();
        public readonly List<J1939Ecu> J1939Ecus = new List<J1939Ecu>();
        /// <summary>
        /// Every ClientConnect protocol string, in arrival order across all connections.
        /// </summary>
        public readonly ConcurrentQueue<string> Connects = new ConcurrentQueue<string>();
        /// <summary>
        /// Every SendMessage payload as received, recorded before any routing, so messages that
        /// reach no unit appear here too.
        /// </summary>
        public readonly ConcurrentQueue<byte[]> Messages = new ConcurrentQueue<byte[]>();
        /// <summary>
        /// Sent back big-endian in the last two bytes of each ClientConnect reply; 0 unless a test
        /// sets it.
        /// </summary>
        public int ConnectReturnValue;
        /// <summary>
        /// Changed only through Interlocked, since several serve threads may disconnect at once.
        /// </summary>
        public int Disconnects;

        /// <summary>
        /// Items that are neither UdsEcu nor J1939Ecu are silently dropped by OfType.
        /// </summary>
        public FakeDongle(params object[] ecus)
        {
            UdsEcus.AddRange(ecus.OfType<UdsEcu>());
            J1939Ecus.AddRange(ecus.OfType<J1939Ecu>());
            // Assigns the client library's static Architecture.NetFactory, a process-wide setting
            // shared by every dongle a test creates.
            Architecture.NetFactory = new Torronix.Vocom2Rp1210Client.Droid.NetFactory();

            // Another test run on this machine may hold the port for a while: wait for it.
            for (var waited = Stopwatch.StartNew(); ; Thread.Sleep(200))
            {
                // The exception filter retries every 200 ms only while the port is in use and
                // under two minutes have passed. After that, or on any other socket error, the
                // SocketException leaves the constructor.
                try
                {
                    listener.Start();
                    break;
                }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.AddressAlreadyInUse && waited.Elapsed < TimeSpan.FromMinutes(2))
                {
                }
            }

            // A background thread does not keep the test process alive if Dispose is never called.
            new Thread(Accept) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The first UDS unit; throws ArgumentOutOfRangeException when the dongle was built without
        /// one.
        /// </summary>
        public UdsEcu Uds => UdsEcus[0];

        /// <summary>
        /// Accepts until Dispose stops the listener, which makes AcceptTcpClient throw a
        /// SocketException that ends the thread quietly.
        /// </summary>
        private void Accept()
        {
            try
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    lock (clients) clients.Add(client);
                    // Each connection gets its own thread because Serve blocks on reading its
                    // stream.
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
            }
        }

        /// <summary>
        /// One RP1210 client per connection: its protocol comes from ClientConnect, each message sent on it
        /// goes to the bus of that protocol and what the units answer is pushed back as ReadMessage frames.
        /// </summary>
        private void Serve(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                // Empty until ClientConnect, so a SendMessage before it matches neither bus branch
                // and is only recorded.
                string protocol = string.Empty;
                // ISO-TP state per unit address, separate for each connection, so two testers
                // never share a half-received message.
                var links = new Dictionary<byte, IsoTpLink>();
                // RP1210 J1939 filters: after connecting every message is discarded until a filter lets it pass.
                var filters = new List<byte[]>();
                // open is cleared in finally and stops the broadcast loop; passAll is set and
                // cleared by SendCommand codes.
                bool passAll = false, open = true;
                // Filter byte 0 holds flag bits: 1 compares the PGN (filter bytes 1-3 with message
                // bytes 0-2), 2 the priority, 4 the source and 8 the destination. For example, a
                // filter 01 04 F0 00 passes the engine-speed broadcast whatever its addresses. The
                // loop iterates a copy of the list.
                Func<byte[], bool> passes = m => passAll || filters.ToArray().Any(f =>
                    ((f[0] & 1) == 0 || m[0] == f[1] && m[1] == f[2] && m[2] == f[3]) && ((f[0] & 2) == 0 || m[3] == f[4]) &&
                    ((f[0] & 4) == 0 || m[4] == f[5]) && ((f[0] & 8) == 0 || m[5] == f[6]));
                try
                {
                    while (true)
                    {
                        // Frame header: 4-byte big-endian length that includes the header, 2-byte
                        // id, three bytes this code never reads, and the command in byte 9.
                        var header = Read(stream, 10);
                        int length = (header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3];
                        int id = (header[4] << 8) | header[5];
                        int command = header[9];
                        // Read throws EndOfStreamException when the tester closes the connection,
                        // and the catch below turns that into a normal end.
                        var payload = Read(stream, length - 10);
                        // Every pushed bus message goes out as command 4, tagged with the request
                        // frame's id and prefixed by the bytes 0,0,0,1.
                        Action<byte[]> push = message => Write(stream, id, 4, new byte[] { 0, 0, 0, 1 }.Concat(message).ToArray());
                        switch ((Rp1210StreamCommand)command)
                        {
                            case Rp1210StreamCommand.ClientConnect:
                                // The connect string starts after the payload's first two bytes.
                                protocol = Encoding.ASCII.GetString(payload, 2, payload.Length - 2);
                                Connects.Enqueue(protocol);
                                // Only J1939 connections start a broadcast task, and it runs until
                                // this connection closes.
                                if (protocol.StartsWith("J1939"))
                                {
                                    // The J1939 units broadcast their engine speed every 100 ms.
                                    Task.Run(async () =>
                                    {
                                        for (; open; await Task.Delay(100))
                                        {
                                            // Only units on this connection's bus broadcast, and
                                            // only frames that pass the filters go out. Until a
                                            // filter is added or pass-all is set, nothing is sent.
                                            foreach (var message in J1939Ecus.Where(e => e.OnBus(protocol)).Select(e => e.Broadcast()).Where(passes)) push(message);
                                        }
                                    });
                                }

                                // For example, ConnectReturnValue 0x0102 gives the payload 00 00
                                // 01 02.
                                Write(stream, id, 1, 0, 0, (byte)(ConnectReturnValue >> 8), (byte)ConnectReturnValue);
                                break;
                            case Rp1210StreamCommand.ClientDisconnect:
                                Interlocked.Increment(ref Disconnects);
                                Write(stream, id, 2);
                                // Returning leaves the using block, which closes the client, and
                                // finally stops the broadcast task.
                                return;
                            case Rp1210StreamCommand.SendMessage:
                                Messages.Enqueue(payload);
                                // UDS units are reached only on a 500 kbit/s, channel 1
                                // connection. Since Bus reads a missing Baud as 0, the connect
                                // string must name the rate.
                                if (protocol.StartsWith("ISO15765") && Bus(protocol) == (500, 1))
                                {
                                    // [CAN type][identifier, 4 bytes][data]; answers go out as [echo][CAN type][identifier][data].
                                    uint canId = (uint)((payload[1] << 24) | (payload[2] << 16) | (payload[3] << 8) | payload[4]);
                                    // Bits 8-15 of the identifier are the target address and the
                                    // low byte is the tester. For example, 0x18DA10F1 targets unit
                                    // 0x10 from tester 0xF1.
                                    byte target = (byte)(canId >> 8);
                                    bool functional = (canId & 0xFFFF0000) == 0x18DB0000;
                                    // A physical identifier reaches only the unit with the
                                    // matching address; a functional one (0x18DB....) reaches
                                    // every UDS unit.
                                    foreach (var ecu in UdsEcus.Where(e => (canId & 0xFFFF0000) == 0x18DA0000 && e.Address == target || functional))
                                    {
                                        if (!links.TryGetValue(ecu.Address, out var link))
                                        {
                                            // Links are created on first contact with a unit. Each
                                            // one sends replies as [0, 1, reply identifier
                                            // big-endian, data], with the identifier computed by
                                            // the link.
                                            links[ecu.Address] = link = new IsoTpLink(ecu, (reply, data) => push(new byte[] { 0, 1, (byte)(reply >> 24), (byte)(reply >> 16), (byte)(reply >> 8), (byte)reply }.Concat(data).ToArray()));
                                        }

                                        // The data handed to the link starts after the CAN type
                                        // byte and the 4-byte identifier.
                                        link.Receive((byte)canId, functional, payload.Skip(5).ToArray());
                                    }
                                }
                                else if (protocol.StartsWith("J1939") && payload.Length >= 6)
                                {
                                    // The J1939 branch needs at least 6 bytes (PGN, priority,
                                    // source, destination). Each unit on this bus may answer; null
                                    // answers and those the filters reject are dropped.
                                    foreach (var answer in J1939Ecus.Where(e => e.OnBus(protocol)).Select(e => e.Answer(payload)).Where(a => a != null && passes(a)))
                                    {
                                        push(answer);
                                    }
                                }

                                break;
                            case Rp1210StreamCommand.SendCommand:
                                // The command code is the payload's first two bytes, big-endian.
                                // Code 3 passes everything, 17 clears the filters and ends
                                // pass-all, and 4 adds the bytes after the code as a filter. Other
                                // codes change nothing.
                                switch ((payload[0] << 8) | payload[1])
                                {
                                    case 3:
                                        passAll = true;
                                        break;
                                    case 17:
                                        passAll = false;
                                        lock (filters) filters.Clear();
                                        break;
                                    case 4:
                                        lock (filters) filters.Add(payload.Skip(2).ToArray());
                                        break;
                                }

                                // Every SendCommand, known or not, is acknowledged as command 6
                                // with four zero bytes followed by the bytes after its code.
                                Write(stream, id, 6, new byte[] { 0, 0, 0, 0 }.Concat(payload.Skip(2)).ToArray());
                                break;
                            case Rp1210StreamCommand.ReadDetailedVersion:
                                // This frame is built by the client library's own class, so it is
                                // written directly under the same stream lock that Write takes.
                                var version = new ReadDetailedVersionReturn(id, "3.1").GetMessageBytes();
                                lock (stream) stream.Write(version, 0, version.Length);
                                break;
                            case Rp1210StreamCommand.GetHardwareStatus:
                                // The hardware status reply is 64 zero bytes.
                                Write(stream, id, 7, new byte[64]);
                                break;
                            default:
                                // Any other command is acknowledged by echoing its number with an
                                // empty payload.
                                Write(stream, id, command);
                                break;
                        }
                    }
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is EndOfStreamException || e is InvalidOperationException)
                {
                }
                finally
                {
                    // Ends the J1939 broadcast loop within one 100 ms tick, whatever way the
                    // connection ended.
                    open = false;
                }
            }
        }

        /// <summary>
        /// The speed (kbit/s) and channel an RP1210 connect string asks for; the UDS units' bus runs at 500 kbit/s on channel 1.
        /// </summary>
        public static (int Baud, int Channel) Bus(string protocol)
        {
            // For example, a string with Baud=250 and Channel=2 gives (250, 2), and one with only
            // Baud=500 gives (500, 1).
            var baud = System.Text.RegularExpressions.Regex.Match(protocol, @"Baud=(\d+)");
            var channel = System.Text.RegularExpressions.Regex.Match(protocol, @"Channel=(\d+)");
            // A missing Baud reads as 0 and a missing Channel as 1.
            return (baud.Success ? int.Parse(baud.Groups[1].Value) : 0, channel.Success ? int.Parse(channel.Groups[1].Value) : 1);
        }

        private static byte[] Read(Stream stream, int count)
        {
            var buffer = new byte[count];
            // Stream.Read may return fewer bytes than asked, so this loops until the count is
            // filled.
            for (int offset = 0; offset < count;)
            {
                int read = stream.Read(buffer, offset, count - offset);
                // Zero bytes read means the peer closed the connection.
                if (read == 0) throw new EndOfStreamException();
                offset += read;
            }

            return buffer;
        }

        private static void Write(Stream stream, int id, int command, params byte[] payload)
        {
            // The length field counts the 10-byte header as well as the payload.
            int length = 10 + payload.Length;
            var frame = new byte[] { (byte)(length >> 24), (byte)(length >> 16), (byte)(length >> 8), (byte)length, (byte)(id >> 8), (byte)id, 0, 0, 0, (byte)command }
                .Concat(payload).ToArray();
            // Serializes the writers of one connection (serve thread, broadcast task, ISO-TP
            // tasks) so their frames never interleave.
            lock (stream)
            {
                stream.Write(frame, 0, frame.Length);
            }
        }

        public void Dispose()
        {
            // Stopping the listener ends Accept, and closing each client makes its Serve read fail
            // and end.
            listener.Stop();
            lock (clients) clients.ForEach(c => c.Close());
        }

        /// <summary>
        /// A control unit's ISO 15765-2 end towards one tester connection.
        /// </summary>
        private sealed class IsoTpLink
        {
            private readonly UdsEcu ecu;
            private readonly Action<uint, byte[]> send;
            /// <summary>
            /// Set when the tester's flow control frame arrives; a multi-frame answer waits on it
            /// after its first frame.
            /// </summary>
            private readonly AutoResetEvent flowControl = new AutoResetEvent(false);
            /// <summary>
            /// Null while no segmented request is being received.
            /// </summary>
            private List<byte> reception;
            /// <summary>
            /// Total request length announced by the first frame.
            /// </summary>
            private int expected;

            public IsoTpLink(UdsEcu ecu, Action<uint, byte[]> send)
            {
                this.ecu = ecu;
                this.send = send;
            }

            public void Receive(byte tester, bool functional, byte[] data)
            {
                if (data.Length == 0) return;
                // Replies swap the addresses: tester 0xF1 and unit 0x10 give 0x18DAF110.
                uint reply = 0x18DA0000u | ((uint)tester << 8) | ecu.Address;
                // The frame type is the upper nibble of the first byte.
                switch (data[0] >> 4)
                {
                    case 0:
                        // Single frame: the low nibble is the length, so 02 10 03 becomes the
                        // request 10 03 and any padding is ignored.
                        Handle(data.Skip(1).Take(data[0] & 0x0F).ToArray(), functional, reply);
                        break;
                    case 1:
                        // First frame: a 12-bit length across the low nibble and the next byte.
                        // For example, 10 14 announces 20 bytes, and the frame's first 6 data
                        // bytes are kept.
                        expected = ((data[0] & 0x0F) << 8) | data[1];
                        reception = data.Skip(2).ToList();
                        // Flow control: continue, with no block limit and no separation time, so
                        // the tester sends all remaining frames at once.
                        send(reply, new byte[] { 0x30, 0x00, 0x00, 0, 0, 0, 0, 0 });
                        break;
                    // Consecutive frames are ignored unless a first frame started a reception;
                    // otherwise they are appended in arrival order.
                    case 2 when reception != null:
                        reception.AddRange(data.Skip(1));
                        if (reception.Count >= expected)
                        {
                            // Take drops the padding of the last frame beyond the announced
                            // length.
                            var request = reception.Take(expected).ToArray();
                            reception = null;
                            Handle(request, functional, reply);
                        }

                        break;
                    case 3:
                        // Releases the answer task waiting after its first frame.
                        flowControl.Set();
                        break;
                }
            }

            private void Handle(byte[] request, bool functional, uint reply)
            {
                if (request.Length == 0) return;
                // Answers run on a task because Receive runs on the serve thread. Waiting for flow
                // control there would block the very thread that must read the flow control frame.
                Task.Run(() =>
                {
                    // Enumerating Answers is what runs the request against the unit, since Answers
                    // is an iterator.
                    foreach (var answer in ecu.Answers(request, functional))
                    {
                        if (answer.Length <= 7)
                        {
                            // Answers of up to 7 bytes go as one single frame, padded with 0xAA to
                            // 8 bytes.
                            send(reply, new[] { (byte)answer.Length }.Concat(answer).Concat(Enumerable.Repeat((byte)0xAA, 7 - answer.Length)).ToArray());
                            continue;
                        }

                        // Longer answers start with a first frame carrying the 12-bit length and
                        // the first 6 bytes.
                        send(reply, new[] { (byte)(0x10 | (answer.Length >> 8)), (byte)answer.Length }.Concat(answer.Take(6)).ToArray());
                        // If no flow control arrives within 2 s, this answer and any later ones
                        // for the request are abandoned.
                        if (!flowControl.WaitOne(2000)) return;
                        byte sequence = 1;
                        // Consecutive frames carry 7 bytes each, and their sequence number wraps
                        // after 15. A 20-byte answer goes out as the first frame (6 bytes), then
                        // 21 (7 bytes) and 22 (7 bytes).
                        for (int offset = 6; offset < answer.Length; offset += 7, sequence++)
                        {
                            var chunk = answer.Skip(offset).Take(7).ToArray();
                            // The last chunk is padded with 0xAA to 8 bytes.
                            send(reply, new[] { (byte)(0x20 | (sequence & 0x0F)) }.Concat(chunk).Concat(Enumerable.Repeat((byte)0xAA, 7 - chunk.Length)).ToArray());
                        }
                    }
                });
            }
        }
    }

    /// <summary>
    /// A UDS (ISO 14229) control unit: data identifiers, stored DTCs with their status, sessions, security
    /// access (key = seed XOR the level's secret, rotated; <see cref="KeyOf"/>), routines that run for a
    /// while and download of memory blocks. Unknown services and identifiers are refused as a control unit does.
    /// </summary>
    internal sealed class UdsEcu
    {
        public readonly byte Address;
        /// <summary>
        /// A write must keep the stored length, so the value set up by a test fixes each
        /// identifier's size.
        /// </summary>
        public readonly ConcurrentDictionary<ushort, byte[]> Dids = new ConcurrentDictionary<ushort, byte[]>();
        /// <summary>
        /// DTC number (3 bytes used) mapped to its status byte.
        /// </summary>
        public readonly Dictionary<uint, byte> Dtcs = new Dictionary<uint, byte>();
        /// <summary>
        /// Every request, including refused ones.
        /// </summary>
        public readonly ConcurrentQueue<byte[]> Requests = new ConcurrentQueue<byte[]>();
        /// <summary>Identifiers that take a write only once security access is granted.</summary>
        public readonly HashSet<ushort> ProtectedDids = new HashSet<ushort>();
        /// <summary>Routines by identifier: how long each runs and the identifier whose value counts up while it runs.</summary>
        public readonly Dictionary<ushort, (TimeSpan Duration, ushort CounterDid)> Routines = new Dictionary<ushort, (TimeSpan, ushort)>();
        /// <summary>
        /// Data of the current download only; cleared by each request download.
        /// </summary>
        public readonly List<byte> Downloaded = new List<byte>();
        /// <summary>Routines that pass at once when started (status 0), as erasing memory and the programming checks do.</summary>
        public readonly HashSet<ushort> CheckRoutines = new HashSet<ushort>();
        /// <summary>The key of a level for a seed; <see cref="KeyOf"/> unless the unit keys another way.</summary>
        public Func<byte, byte[], byte[]> Key = KeyOf;
        /// <summary>A service that answers this negative response code instead of its positive answer.</summary>
        public readonly Dictionary<byte, byte> Refusals = new Dictionary<byte, byte>();

        /// <summary>
        /// Start time of each routine started and not stopped.
        /// </summary>
        private readonly Dictionary<ushort, Stopwatch> running = new Dictionary<ushort, Stopwatch>();
        /// <summary>
        /// Session 1 is the default session. unlocked is 0 while locked and otherwise holds the
        /// granted odd level. seededLevel is the level of the last seed request.
        /// </summary>
        private byte session = 1, unlocked, seededLevel;
        /// <summary>
        /// Null when no seed is waiting for its key; cleared after one key attempt.
        /// </summary>
        private byte[] seed;
        /// <summary>
        /// -1 while no download is open; otherwise the bytes still expected.
        /// </summary>
        private int downloadLeft = -1;
        /// <summary>
        /// Sequence number the next transfer block must carry.
        /// </summary>
        private byte blockCounter;

        public UdsEcu(byte address)
        {
            Address = address;
        }

        /// <summary>
        /// Each seed byte is XORed with 0x5A plus the level, rotated left one bit, then increased
        /// by its index. At level 1, seed bytes 00 01 give 5B rotated to B6, plus 0, then 5A
        /// rotated to B4, plus 1: B6 B5.
        /// </summary>
        public static byte[] KeyOf(byte level, byte[] seed) => seed.Select((b, i) => (byte)(((b ^ (0x5A + level)) << 1 | (b ^ (0x5A + level)) >> 7) + i)).ToArray();

        /// <summary>
        /// Nothing here runs, not even logging the request, until the result is enumerated.
        /// </summary>
        public IEnumerable<byte[]> Answers(byte[] request, bool functional)
        {
            Requests.Enqueue(request);
            byte service = request[0];
            byte[] answer;
            // Requests from several connections' tasks can arrive at once, so state changes are
            // serialized on the unit.
            lock (this)
            {
                // A refused service returns its code before Answer runs, so it changes no state.
                answer = Refusals.TryGetValue(service, out var code) ? Negative(service, code) : Answer(request);
                // Routine counters are refreshed only when a request arrives, not in the
                // background.
                UpdateRoutines();
            }

            // A functional request is answered only when it has something to say; a suppressed positive answer is not sent.
            if (answer == null || functional && answer[0] == 0x7F) yield break;
            yield return answer;
        }

        private static byte[] Negative(byte service, byte code) => new byte[] { 0x7F, service, code };

        private byte[] Answer(byte[] request)
        {
            byte service = request[0];
            // A request of one byte is treated as having sub-function 0.
            byte sub = request.Length > 1 ? request[1] : (byte)0;
            switch (service)
            {
                case 0x3E:
                    // With bit 0x80 set, the positive answer is suppressed, so null leads to
                    // nothing being sent.
                    return (sub & 0x80) != 0 ? null : new byte[] { 0x7E, sub };
                case 0x10:
                    // Entering any session, even the current one, locks security access again.
                    session = (byte)(sub & 0x7F);
                    unlocked = 0;
                    // The positive answer carries the fixed timing bytes 00 32 01 F4.
                    return (sub & 0x80) != 0 ? null : new byte[] { 0x50, sub, 0x00, 0x32, 0x01, 0xF4 };
                case 0x11:
                    // A reset returns the unit to the default session and locks it.
                    session = 1;
                    unlocked = 0;
                    return (sub & 0x80) != 0 ? null : new byte[] { 0x51, sub };
                case 0x28:
                case 0x85:
                    // The positive answer is the service code plus 0x40, for example 0x28 gives
                    // 0x68.
                    return (sub & 0x80) != 0 ? null : new byte[] { (byte)(service + 0x40), sub };
                case 0x22:
                {
                    var answer = new List<byte> { 0x62 };
                    // Identifiers are read in pairs of bytes, and a trailing odd byte is ignored.
                    // For example, 22 F1 90 gives 62 F1 90 followed by the stored value.
                    for (int i = 1; i + 1 < request.Length; i += 2)
                    {
                        // One unknown identifier refuses the whole request with 0x31.
                        if (!Dids.TryGetValue((ushort)((request[i] << 8) | request[i + 1]), out var data)) return Negative(service, 0x31);
                        answer.AddRange(new[] { request[i], request[i + 1] }.Concat(data));
                    }

                    return answer.ToArray();
                }
                case 0x2E:
                {
                    ushort did = (ushort)((request[1] << 8) | request[2]);
                    // The checks run in order: unknown identifier (0x31), then protected while
                    // locked (0x33), then wrong length (0x13).
                    if (!Dids.TryGetValue(did, out var old)) return Negative(service, 0x31);
                    if (ProtectedDids.Contains(did) && unlocked == 0) return Negative(service, 0x33);
                    if (request.Length - 3 != old.Length) return Negative(service, 0x13);
                    Dids[did] = request.Skip(3).ToArray();
                    return new byte[] { 0x6E, request[1], request[2] };
                }
                case 0x19:
                    // Only report by status mask (0x02) is served; other sub-functions get 0x12.
                    if (sub != 0x02) return Negative(service, 0x12);
                    // Lists each DTC whose status shares a bit with the mask, as three big-endian
                    // bytes plus status. With mask 0x08, DTC 0x123456 with status 0x09 gives 12 34
                    // 56 09.
                    return new byte[] { 0x59, 0x02, 0xFF }
                        .Concat(Dtcs.Where(d => (d.Value & request[2]) != 0).SelectMany(d => new[] { (byte)(d.Key >> 16), (byte)(d.Key >> 8), (byte)d.Key, d.Value }))
                        .ToArray();
                case 0x14:
                    // Clears every DTC, whatever group the request names.
                    Dtcs.Clear();
                    return new byte[] { 0x54 };
                case 0x27:
                    // Security access is refused in the default session.
                    if (session == 1) return Negative(service, 0x7F);
                    if ((sub & 1) == 1)
                    {
                        // An odd sub-function asks for a seed: all zeros when that level is
                        // already unlocked, otherwise 4 random bytes taken from a new Guid.
                        seed = unlocked == sub ? new byte[4] : Guid.NewGuid().ToByteArray().Take(4).ToArray();
                        seededLevel = sub;
                        return new byte[] { 0x67, sub }.Concat(seed).ToArray();
                    }

                    // The key must use the seed's level plus one (seed at 01, key at 02) while a
                    // seed is pending; otherwise 0x24.
                    if (seed == null || seededLevel != sub - 1) return Negative(service, 0x24);
                    bool match = request.Skip(2).SequenceEqual(Key(seededLevel, seed));
                    // The seed is cleared before checking the result, so a wrong key needs a new
                    // seed.
                    seed = null;
                    if (!match) return Negative(service, 0x35);
                    unlocked = seededLevel;
                    return new byte[] { 0x67, sub };
                case 0x31:
                {
                    ushort routine = (ushort)((request[2] << 8) | request[3]);
                    // Check routines pass at once on start with status 0, even when they are not
                    // in Routines.
                    if (sub == 0x01 && CheckRoutines.Contains(routine)) return new byte[] { 0x71, sub, request[2], request[3], 0x00 };
                    if (!Routines.TryGetValue(routine, out var definition)) return Negative(service, 0x31);
                    var head = new byte[] { 0x71, sub, request[2], request[3] };
                    // A routine counts as running only while its elapsed time is under its
                    // duration.
                    bool isRunning = running.TryGetValue(routine, out var clock) && clock.Elapsed < definition.Duration;
                    switch (sub)
                    {
                        case 0x01:
                            // A routine can be started again only after its duration has passed.
                            if (isRunning) return Negative(service, 0x24);
                            running[routine] = Stopwatch.StartNew();
                            // Restarting resets the counter identifier, creating it if it was
                            // missing.
                            Dids[definition.CounterDid] = new byte[2];
                            // Status record: asynchronous with automatic stop, started.
                            return head.Concat(new byte[] { 0x02, 0x00 }).ToArray();
                        case 0x02:
                            if (!isRunning) return Negative(service, 0x24);
                            // Stopping removes the clock, so later result requests get 0x24.
                            running.Remove(routine);
                            return head.Concat(new byte[] { 0x02, 0x01 }).ToArray();
                        case 0x03:
                            // clock is null when the routine was never started or was stopped.
                            if (clock == null) return Negative(service, 0x24);
                            // Busy while running, then completed.
                            return isRunning ? Negative(service, 0x21) : head.Concat(new byte[] { 0x02, 0x00 }).ToArray();
                        default:
                            return Negative(service, 0x12);
                    }
                }
                case 0x34:
                {
                    // A download needs security access at some level.
                    if (unlocked == 0) return Negative(service, 0x33);
                    // The format byte gives the address length in its low nibble and the size
                    // length in its high nibble. For 0x44, 4 address bytes are followed by a
                    // 4-byte big-endian size.
                    int addressLength = request[2] & 0x0F, sizeLength = request[2] >> 4;
                    downloadLeft = request.Skip(3 + addressLength).Take(sizeLength).Aggregate(0, (a, b) => (a << 8) | b);
                    blockCounter = 1;
                    Downloaded.Clear();
                    // 0x20 announces a 2-byte maximum block length, 0x0102 (258 bytes).
                    return new byte[] { 0x74, 0x20, 0x01, 0x02 };
                }
                case 0x36:
                    if (downloadLeft < 0) return Negative(service, 0x24);
                    // Blocks must arrive in sequence, starting at 1; the byte counter wraps from
                    // 255 to 0.
                    if (sub != blockCounter) return Negative(service, 0x73);
                    // A block must not exceed the bytes still expected.
                    if (request.Length - 2 > downloadLeft) return Negative(service, 0x71);
                    Downloaded.AddRange(request.Skip(2));
                    downloadLeft -= request.Length - 2;
                    blockCounter++;
                    return new byte[] { 0x76, sub };
                case 0x37:
                    // Exit is accepted only after exactly the announced size has arrived; it then
                    // closes the download.
                    if (downloadLeft != 0) return Negative(service, 0x24);
                    downloadLeft = -1;
                    return new byte[] { 0x77 };
                default:
                    // Any other service is answered as not supported.
                    return Negative(service, 0x11);
            }
        }

        /// <summary>
        /// Each running routine counts its identifier up by one every 100 ms until it ends.
        /// </summary>
        private void UpdateRoutines()
        {
            foreach (var routine in running)
            {
                var definition = Routines[routine.Key];
                // Elapsed time is capped at the duration, so a finished routine's counter stays at
                // its final value. 2.35 s into a 5 s routine gives 23, stored as 00 17.
                var ms = Math.Min(routine.Value.ElapsedMilliseconds, (long)definition.Duration.TotalMilliseconds);
                Dids[definition.CounterDid] = new[] { (byte)(ms / 100 >> 8), (byte)(ms / 100) };
            }
        }
    }

    /// <summary>
    /// A J1939 control unit: answers requests (PGN 0xEA00) sent to it or to all for its address claim, VIN,
    /// DM1 (lamps and active DTCs: SPN, FMI, occurrence count) and DM29 (regulated DTC counts: it holds
    /// none), and refuses every other requested PGN with a NACK.
    /// </summary>
    internal sealed class J1939Ecu
    {
        public readonly byte Address;
        public string Vin = "YV2A4C2A1VB123456";
        public readonly List<(int Spn, byte Fmi, byte Count)> ActiveDtcs = new List<(int, byte, byte)>();
        public double EngineSpeed = 600;
        /// <summary>The J1939 bus it sits on: 250 kbit/s on the dongle's second CAN channel unless told.</summary>
        public (int Baud, int Channel) Bus = (250, 2);

        public J1939Ecu(byte address)
        {
            Address = address;
        }

        /// <summary>
        /// A connect string without Channel parses as channel 1, so it misses the default bus (250,
        /// 2).
        /// </summary>
        public bool OnBus(string protocol) => FakeDongle.Bus(protocol) == Bus;

        /// <summary>
        /// Its electronic engine controller 1 message (PGN 0xF004): engine speed in bytes 4-5, 0.125 rpm a bit.
        /// </summary>
        public byte[] Broadcast()
        {
            // 600 rpm gives 4800 (0x12C0), sent little-endian as C0 12.
            int speed = (int)(EngineSpeed / 0.125);
            // Layout: PGN F004 little-endian, priority 3, this source, destination 0xFF, then 8
            // data bytes with the speed in data bytes 3 and 4 counted from 0.
            return new byte[] { 0x04, 0xF0, 0x00, 3, Address, 0xFF, 0xFF, 0xFF, 0xFF, (byte)speed, (byte)(speed >> 8), 0xFF, 0xFF, 0xFF };
        }

        /// <summary>
        /// Takes an RP1210 J1939 message [PGN, 3][priority][source][destination][data] and gives the answer in
        /// the same layout, or null.
        /// </summary>
        public byte[] Answer(byte[] message)
        {
            // The PGN is three bytes, little-endian.
            int pgn = message[0] | (message[1] << 8) | (message[2] << 16);
            byte requester = message[4], destination = message[5];
            // Only requests (PGN 0xEA00) with 3 data bytes, sent to this address or to all (0xFF),
            // get an answer.
            if (pgn != 0xEA00 || message.Length < 9 || destination != 0xFF && destination != Address) return null;

            // The requested PGN follows in the data, also little-endian.
            int requested = message[6] | (message[7] << 8) | (message[8] << 16);
            int answerPgn = requested;
            byte answerDestination = requester;
            byte[] data;
            switch (requested)
            {
                case 0xEE00:
                    // Its NAME: identity number from the address, manufacturer code 0x0A2, engine function.
                    data = new byte[] { Address, 0x00, 0x40, 0x14, 0x00, 0x00, 0x00, 0x80 };
                    // The address claim goes to all, not only to the requester.
                    answerDestination = 0xFF;
                    break;
                case 0xFEEC:
                    // The VIN is followed by an asterisk.
                    data = Encoding.ASCII.GetBytes(Vin + "*");
                    break;
                case 0xFECA:
                    // The first byte is 0x40 when any DTC is active, otherwise 0. Each DTC is SPN
                    // low byte, SPN middle byte, SPN bits 16-18 shifted into the top 3 bits
                    // combined with the FMI, then count. SPN 100 with FMI 1 and count 2 gives 64
                    // 00 01 02.
                    data = new byte[] { (byte)(ActiveDtcs.Any() ? 0x40 : 0x00), 0xFF }
                        .Concat(ActiveDtcs.SelectMany(d => new[] { (byte)d.Spn, (byte)(d.Spn >> 8), (byte)(((d.Spn >> 16) << 5) | d.Fmi), d.Count }))
                        .ToArray();
                    break;
                case 0x9E00:
                    // DM29 with every count zero.
                    data = new byte[] { 0, 0, 0, 0, 0, 0, 0xFF, 0xFF };
                    break;
                default:
                    // Any other PGN gets a NACK (PGN 0xE800) naming the requester and the
                    // requested PGN, little-endian.
                    answerPgn = 0xE800;
                    data = new byte[] { 0x01, 0xFF, 0xFF, 0xFF, requester, (byte)requested, (byte)(requested >> 8), (byte)(requested >> 16) };
                    break;
            }

            // Answers go out with priority 6 from this unit's address.
            return new byte[] { (byte)answerPgn, (byte)(answerPgn >> 8), (byte)(answerPgn >> 16), 6, Address, answerDestination }.Concat(data).ToArray();
        }
    }
}
