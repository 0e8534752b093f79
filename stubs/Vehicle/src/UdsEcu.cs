// Stands in for one ECU's UDS (ISO 14229) server: sessions, identification and parameters by DID, DTCs, routines, I/O control, security access, download and reset, each answer computed from its state.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Vehicle
{
    public class UdsEcu
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        private static readonly ushort[] IdentificationDids = { 0xF183, 0xF184, 0xF185, 0xF187, 0xF188, 0xF18C, 0xF190, 0xF191 };
        private readonly object sync = new object();
        private readonly Dictionary<ushort, byte[]> values = new Dictionary<ushort, byte[]>();
        private readonly Dictionary<ushort, ParameterData> live = new Dictionary<ushort, ParameterData>();
        private readonly Dictionary<ushort, byte[]> overrides = new Dictionary<ushort, byte[]>();
        private readonly Dictionary<ushort, RoutineRun> runs = new Dictionary<ushort, RoutineRun>();
        private readonly List<FaultData> faults;
        private byte session = 1;
        private byte unlockedLevel;
        private byte seedLevel;
        private byte[] seed;
        private int seedCount;
        private int failedKeys;
        private List<byte> download;
        private int downloadSize;
        private byte downloadSequence;

        private readonly string vehicleChassisId;
        private string chassisId;

        /// <summary>An ECU of the vehicle with the given VIN and chassis id; one moved from another vehicle holds its own chassis id (EcuData.ChassisId) until its memory is erased for programming.</summary>
        public UdsEcu(EcuData data, string vin, string vehicleChassisId)
        {
            this.vehicleChassisId = vehicleChassisId ?? string.Empty;
            chassisId = data.ChassisId ?? this.vehicleChassisId;
            Data = data;
            Address = Convert.ToByte(data.Address, 16);
            values[0xF190] = Encoding.ASCII.GetBytes(vin);
            foreach (var pair in data.Identification)
            {
                values[Hex.Id(pair.Key)] = Encoding.ASCII.GetBytes(pair.Value);
            }

            foreach (var parameter in data.Parameters)
            {
                values[Hex.Id(parameter.Did)] = Hex.Parse(parameter.Value);
                if (parameter.Min.HasValue && parameter.Max.HasValue)
                {
                    live[Hex.Id(parameter.Did)] = parameter;
                }
            }

            faults = data.Faults.ToList();
        }

        public EcuData Data { get; }

        public byte Address { get; }

        public string SoftwarePartNumber
        {
            get { lock (sync) return Encoding.ASCII.GetString(values[0xF188]); }
        }

        /// <summary>A DID's value as a read would give it now, or null.</summary>
        public byte[] Read(ushort did)
        {
            lock (sync) return Value(did);
        }

        /// <summary>The key for a seed: key[i] = seed[i] XOR c[i mod 4], c being the ECU's four-byte security constant (most significant byte first), as the gateway's key calculation stand-in computes it.</summary>
        public static byte[] Key(string securityConstant, byte[] seed)
        {
            uint constant = Convert.ToUInt32(securityConstant, 16);
            return seed.Select((b, i) => (byte)(b ^ (byte)(constant >> (8 * (3 - i % 4))))).ToArray();
        }

        /// <summary>Answers one request; null for no answer (suppressed positive answers, and on functional requests the NRCs 0x11, 0x12, 0x31).</summary>
        public byte[] Handle(byte[] request, bool functional)
        {
            byte[] response;
            lock (sync)
            {
                response = Serve(request);
            }

            if (response != null && response[0] == 0x7F && functional && (response[2] == 0x11 || response[2] == 0x12 || response[2] == 0x31 || response[2] == 0x7E || response[2] == 0x7F))
            {
                return null;
            }

            Console.WriteLine($"{Data.Name}: {Hex.Of(request.Take(16))} -> {(response == null ? "(none)" : Hex.Of(response.Take(16)))}");
            return response;
        }

        private byte[] Serve(byte[] r)
        {
            byte sid = r[0];
            bool suppress = r.Length > 1 && (r[1] & 0x80) != 0 && (sid == 0x10 || sid == 0x11 || sid == 0x3E || sid == 0x28 || sid == 0x85);
            byte[] answer = sid switch
            {
                0x10 => SessionControl(r),
                0x11 => Reset(r),
                0x14 => ClearDtcs(r),
                0x19 => ReadDtcs(r),
                0x22 => ReadDids(r),
                0x27 => SecurityAccess(r),
                0x28 or 0x85 => r.Length >= 2 ? new[] { (byte)(sid + 0x40), (byte)(r[1] & 0x7F) } : Nrc(sid, 0x13),
                0x2E => WriteDid(r),
                0x2F => IoControl(r),
                0x31 => RoutineControl(r),
                0x34 => RequestDownload(r),
                0x36 => TransferData(r),
                0x37 => TransferExit(r),
                0x3E => r.Length == 2 && (r[1] & 0x7F) == 0 ? new byte[] { 0x7E, 0x00 } : Nrc(sid, r.Length == 2 ? (byte)0x12 : (byte)0x13),
                _ => Nrc(sid, 0x11),
            };
            return suppress && answer[0] != 0x7F ? null : answer;
        }

        private static byte[] Nrc(byte sid, byte code) => new byte[] { 0x7F, sid, code };

        private static ushort Word(byte[] r, int at) => (ushort)((r[at] << 8) | r[at + 1]);

        private byte[] SessionControl(byte[] r)
        {
            if (r.Length != 2)
            {
                return Nrc(0x10, 0x13);
            }

            byte type = (byte)(r[1] & 0x7F);
            if (type < 1 || type > 3)
            {
                return Nrc(0x10, 0x12);
            }

            if (type != session)
            {
                unlockedLevel = 0;
                seed = null;
            }

            session = type;
            // The timing record is fixed for every session: P2 = 0x0032 = 50 ms and P2* = 0x01F4 =
            // 500, which in units of 10 ms is 5000 ms. An ISO 14229 server reports its own timing
            // values here.
            return new byte[] { 0x50, type, 0x00, 0x32, 0x01, 0xF4 };
        }

        private byte[] Reset(byte[] r)
        {
            byte type = r.Length == 2 ? (byte)(r[1] & 0x7F) : (byte)0;
            if (r.Length != 2)
            {
                return Nrc(0x11, 0x13);
            }

            if (type < 1 || type > 3)
            {
                return Nrc(0x11, 0x12);
            }

            // The positive answer is built at once and the next request is served as usual, with
            // no restart period. Values written with 2E, cleared faults and the software part
            // number from a download all stay as they were; only session, security, I/O overrides,
            // routine runs and any open download are reset.
            session = 1;
            unlockedLevel = 0;
            seed = null;
            overrides.Clear();
            runs.Clear();
            download = null;
            return new byte[] { 0x51, type };
        }

        private byte[] ClearDtcs(byte[] r)
        {
            if (r.Length != 4)
            {
                return Nrc(0x14, 0x13);
            }

            uint group = (uint)((r[1] << 16) | (r[2] << 8) | r[3]);
            if (group != 0xFFFFFF && !faults.Any(f => Matches(f, group)))
            {
                return Nrc(0x14, 0x31);
            }

            faults.RemoveAll(f => group == 0xFFFFFF || Matches(f, group));
            return new byte[] { 0x54 };
        }

        private static bool Matches(FaultData fault, uint group)
        {
            byte[] b = fault.Bytes();
            return (uint)((b[0] << 16) | (b[1] << 8) | b[2]) == group;
        }

        private byte[] ReadDtcs(byte[] r)
        {
            if (r.Length < 2)
            {
                return Nrc(0x19, 0x13);
            }

            byte type = (byte)(r[1] & 0x7F);
            if ((type == 0x01 || type == 0x02) && r.Length != 3 || type == 0x0A && r.Length != 2 || type == 0x06 && r.Length != 6 || type == 0x08 && r.Length != 4)
            {
                return Nrc(0x19, 0x13);
            }

            byte mask = type == 0x0A ? (byte)0xFF : type == 0x08 ? r[3] : r[2];
            var matching = faults.Where(f => type == 0x0A || (Hex.Parse(f.Status)[0] & mask) != 0).ToList();
            switch (type)
            {
                case 0x06:
                    return ExtendedData(r);
                case 0x08:
                    var bySeverity = new List<byte> { 0x59, 0x08, 0xFF };
                    foreach (var fault in matching.Where(f => (Hex.Parse(f.Severity).FirstOrDefault() & r[2]) != 0))
                    {
                        bySeverity.Add(Hex.Parse(fault.Severity)[0]);
                        bySeverity.Add(0x00);
                        bySeverity.AddRange(fault.Bytes());
                        bySeverity.Add(Hex.Parse(fault.Status)[0]);
                    }

                    return bySeverity.ToArray();
                case 0x01:
                    // The availability mask (0xFF) and the DTC format identifier (0x01, the ISO
                    // 14229-1 format) are fixed. The two count bytes are big-endian: 3 matching
                    // faults give 00 03.
                    return new byte[] { 0x59, 0x01, 0xFF, 0x01, (byte)(matching.Count >> 8), (byte)matching.Count };
                case 0x02:
                case 0x0A:
                    var answer = new List<byte> { 0x59, type, 0xFF };
                    foreach (var fault in matching)
                    {
                        answer.AddRange(fault.Bytes());
                        answer.Add(Hex.Parse(fault.Status)[0]);
                    }

                    return answer.ToArray();
                default:
                    return Nrc(0x19, 0x12);
            }
        }

        /// <summary>
        /// The extended data records of one stored fault (19 06): 10 and 11 the UTC times it first and last failed (seconds
        /// since 1970), 20 its occurrence counter; FF asks for all. A record the fault holds no value for is left out.
        /// </summary>
        private byte[] ExtendedData(byte[] r)
        {
            var fault = faults.FirstOrDefault(f => f.Bytes().SequenceEqual(r.Skip(2).Take(3)));
            byte record = r[5];
            if (fault == null || record != 0x10 && record != 0x11 && record != 0x20 && record != 0xFF)
            {
                return Nrc(0x19, 0x31);
            }

            var answer = new List<byte> { 0x59, 0x06 };
            answer.AddRange(fault.Bytes());
            answer.Add(Hex.Parse(fault.Status)[0]);
            void Add(byte number, long? value, int length)
            {
                if (value.HasValue && (record == number || record == 0xFF))
                {
                    answer.Add(number);
                    answer.AddRange(Encode(value.Value, length));
                }
            }

            Add(0x10, fault.FirstFailed?.ToUnixTimeSeconds(), 4);
            Add(0x11, fault.LastFailed?.ToUnixTimeSeconds(), 4);
            Add(0x20, fault.Occurrences, 2);
            return answer.ToArray();
        }

        private byte[] ReadDids(byte[] r)
        {
            if (r.Length < 3 || r.Length % 2 != 1)
            {
                return Nrc(0x22, 0x13);
            }

            var answer = new List<byte> { 0x62 };
            for (int at = 1; at < r.Length; at += 2)
            {
                ushort did = Word(r, at);
                byte[] value = Value(did);
                if (value != null)
                {
                    answer.Add(r[at]);
                    answer.Add(r[at + 1]);
                    answer.AddRange(value);
                }
            }

            return answer.Count > 1 ? answer.ToArray() : Nrc(0x22, 0x31);
        }

        /// <summary>A DID's value now: held by I/O control, moved by a running routine, varying around its stored value, or as stored.</summary>
        private byte[] Value(ushort did)
        {
            byte[] identification = Identification(did);
            if (identification != null)
            {
                return identification;
            }

            if (!values.TryGetValue(did, out byte[] stored))
            {
                return null;
            }

            if (overrides.TryGetValue(did, out byte[] held))
            {
                return held;
            }

            long now = Clock.ElapsedMilliseconds;
            foreach (var run in runs.Values.Where(x => x.EndedAt == null))
            {
                var monitor = run.Routine.Monitor.FirstOrDefault(m => Hex.Id(m.Did) == did);
                if (monitor != null)
                {
                    double part = Math.Min(1.0, (now - run.StartedAt) / (run.Routine.Seconds * 1000.0));
                    return Encode((long)(run.StartValues[did] + ((monitor.To - run.StartValues[did]) * part)), stored.Length);
                }
            }

            if (live.TryGetValue(did, out var parameter))
            {
                double phase = (now / 1000.0 * 2 * Math.PI / (6 + (did % 7))) + did;
                double middle = (parameter.Min.Value + parameter.Max.Value) / 2.0;
                double swing = (parameter.Max.Value - parameter.Min.Value) / 2.0;
                return Encode((long)Math.Round(middle + (swing * Math.Sin(phase))), stored.Length);
            }

            return stored;
        }

        /// <summary>
        /// The identification DIDs in the layout the TEA2+ node reader reads: F197 node name (family, type, position,
        /// two bytes each), F181/F182 application software/data (count, then module type, part number of 8 and
        /// revision of 3 characters; MSW from F188, boot loader from F183), F191 "TEA2+" hardware (count, part, revision),
        /// 0100 chassis identification (brand of 3 characters, then the chassis id: series of 5, number of 6).
        /// </summary>
        private byte[] Identification(ushort did)
        {
            byte[] Component(byte type, ushort source) => new[] { type }.Concat(Encoding.Latin1.GetBytes(Encoding.Latin1.GetString(values[source]).PadRight(8).Substring(0, 8) + "001")).ToArray();
            switch (did)
            {
                case 0xF197 when Data.NodeName != null:
                    return Data.NodeName.Split('.').SelectMany(p => DongleServer.BigEndian(uint.Parse(p), 2)).ToArray();
                case 0xF181:
                    return new byte[] { 2 }.Concat(Component(5, 0xF188)).Concat(Component(3, 0xF183)).ToArray();
                case 0xF182 when Data.DataPartNumber != null:
                    return new byte[] { 1, 7 }.Concat(Encoding.Latin1.GetBytes(Data.DataPartNumber.PadRight(8).Substring(0, 8) + "001")).ToArray();
                case 0xF191:
                    return Encoding.Latin1.GetBytes("TEA2+").Append((byte)1).Concat(Component(0, 0xF191).Skip(1)).ToArray();
                case 0x0100:
                    return Encoding.Latin1.GetBytes("MDE" + chassisId);
                default:
                    return null;
            }
        }

        private static byte[] Encode(long value, int length) => DongleServer.BigEndian((uint)value, length);

        private static long Decode(byte[] value) => value.Aggregate(0L, (total, b) => (total << 8) | b);

        private byte[] WriteDid(byte[] r)
        {
            if (r.Length < 4)
            {
                return Nrc(0x2E, 0x13);
            }

            ushort did = Word(r, 1);
            if (!values.TryGetValue(did, out byte[] stored) || Identification(did) != null)
            {
                return Nrc(0x2E, 0x31);
            }

            byte[] value = r.Skip(3).ToArray();
            bool identification = IdentificationDids.Contains(did);
            if (identification && unlockedLevel == 0)
            {
                return Nrc(0x2E, 0x33);
            }

            if (!identification && value.Length != stored.Length)
            {
                return Nrc(0x2E, 0x13);
            }

            values[did] = value;
            live.Remove(did);
            return new byte[] { 0x6E, r[1], r[2] };
        }

        private byte[] IoControl(byte[] r)
        {
            if (r.Length < 4)
            {
                return Nrc(0x2F, 0x13);
            }

            ushort did = Word(r, 1);
            byte[] current = Value(did);
            if (current == null)
            {
                return Nrc(0x2F, 0x31);
            }

            switch (r[3])
            {
                case 0x00: // return control to ECU
                    overrides.Remove(did);
                    break;
                case 0x01: // reset to default
                    overrides.Remove(did);
                    values[did] = Hex.Parse(Data.Parameters.FirstOrDefault(p => Hex.Id(p.Did) == did)?.Value) is { Length: > 0 } initial ? initial : values[did];
                    break;
                case 0x02: // freeze current state
                    overrides[did] = current;
                    break;
                case 0x03: // short term adjustment
                    if (r.Length != 4 + current.Length)
                    {
                        return Nrc(0x2F, 0x13);
                    }

                    overrides[did] = r.Skip(4).ToArray();
                    break;
                default:
                    return Nrc(0x2F, 0x31);
            }

            return new byte[] { 0x6F, r[1], r[2], r[3] }.Concat(Value(did)).ToArray();
        }

        /// <summary>
        /// Start, stop, results. The status record is [implementation: 2 async with automatic stop][execution status:
        /// 0 ok, 1 stopped before completed][result]; while the routine runs, results are answered busy (NRC 0x21).
        /// A routine given a start status answers its start with it and does not run (a condition not met).
        /// </summary>
        private byte[] RoutineControl(byte[] r)
        {
            if (r.Length < 4)
            {
                return Nrc(0x31, 0x13);
            }

            byte type = (byte)(r[1] & 0x7F);
            ushort id = Word(r, 2);
            if (type == 1 && session == 2 && (id == 0xFF00 || id == 0x0202 || id == 0xFF01))
            {
                return ProgrammingRoutine(id);
            }

            var routine = Data.Routines.FirstOrDefault(x => Hex.Id(x.Id) == id);
            if (routine == null)
            {
                return Nrc(0x31, 0x31);
            }

            if (type < 1 || type > 3)
            {
                return Nrc(0x31, 0x12);
            }

            runs.TryGetValue(id, out var run);
            long now = Clock.ElapsedMilliseconds;
            if (run != null && run.EndedAt == null && now - run.StartedAt >= routine.Seconds * 1000L)
            {
                run.EndedAt = run.StartedAt + (routine.Seconds * 1000L);
            }

            var head = new byte[] { 0x71, type, r[2], r[3], 0x02 };
            switch (type)
            {
                case 1:
                    if (run != null && run.EndedAt == null)
                    {
                        return Nrc(0x31, 0x24);
                    }

                    if (!Accepts(routine, r.Skip(4).ToArray()))
                    {
                        return Nrc(0x31, 0x31);
                    }

                    if (!string.IsNullOrEmpty(routine.Start))
                    {
                        return head.Concat(Hex.Parse(routine.Start)).ToArray();
                    }

                    runs[id] = new RoutineRun(routine, now, routine.Monitor.ToDictionary(m => Hex.Id(m.Did), m => Decode(Value(Hex.Id(m.Did)) ?? new byte[1])));
                    return head.Append((byte)0x00).ToArray();
                case 2:
                    if (run == null || run.EndedAt != null)
                    {
                        return Nrc(0x31, 0x24);
                    }

                    run.EndedAt = now;
                    run.Stopped = true;
                    return head.Append((byte)0x01).ToArray();
                default:
                    if (run == null)
                    {
                        return Nrc(0x31, 0x24);
                    }

                    if (run.EndedAt == null)
                    {
                        return Nrc(0x31, 0x21);
                    }

                    return head.Append(run.Stopped ? (byte)0x01 : (byte)0x00).Concat(Hex.Parse(routine.Result)).ToArray();
            }
        }

        /// <summary>
        /// A routine given the bits of its option record (input) takes a record of that length that selects
        /// at least one of them and no other; any other start is out of range. One given none takes any record.
        /// </summary>
        private static bool Accepts(RoutineData routine, byte[] option)
        {
            if (routine.Input == null)
            {
                return true;
            }

            byte[] bits = Hex.Parse(routine.Input);
            return option.Length == bits.Length && option.Any(b => b != 0) && !option.Where((b, i) => (b & ~bits[i]) != 0).Any();
        }

        /// <summary>Seed for odd sub-functions (zero when the level is open already), key for even ones; a wrong key gets NRC 0x35, the third one 0x36.</summary>
        private byte[] SecurityAccess(byte[] r)
        {
            if (r.Length < 2)
            {
                return Nrc(0x27, 0x13);
            }

            byte type = (byte)(r[1] & 0x7F);
            byte level = (byte)((type + 1) / 2);
            if (type == 0)
            {
                return Nrc(0x27, 0x12);
            }

            if (type % 2 == 1)
            {
                if (unlockedLevel == level)
                {
                    return new byte[] { 0x67, type, 0, 0, 0, 0 };
                }

                seedCount++;
                seedLevel = level;
                seed = SHA256.HashData(Encoding.ASCII.GetBytes($"{Data.Name}/{values[0xF18C].Length}/{seedCount}/{Clock.ElapsedTicks}")).Take(4).ToArray();
                return new byte[] { 0x67, type }.Concat(seed).ToArray();
            }

            if (seed == null || seedLevel != level)
            {
                return Nrc(0x27, 0x24);
            }

            byte[] expected = Key(Data.SecurityConstant, seed);
            seed = null;
            if (!r.Skip(2).SequenceEqual(expected))
            {
                failedKeys++;
                // The failure count is only reset by a correct key, not by a session change or
                // reset. After the third wrong key the stub answers 0x36 but starts no delay, so
                // the next seed request is served at once. Under ISO 14229-1, the server starts a
                // delay timer and answers 0x37 until it runs out.
                return Nrc(0x27, failedKeys >= 3 ? (byte)0x36 : (byte)0x35);
            }

            failedKeys = 0;
            unlockedLevel = level;
            return new byte[] { 0x67, type };
        }

        /// <summary>
        /// The programming routines erase memory (FF00), check the downloaded module (0202) and check programming dependencies (FF01): in the
        /// programming session, with security access, they pass (status 0). Erasing drops the chassis id an ECU brought from another vehicle:
        /// from then on it holds the vehicle's, which the vehicle's other ECUs give it.
        /// </summary>
        private byte[] ProgrammingRoutine(ushort id)
        {
            if (unlockedLevel == 0)
            {
                return Nrc(0x31, 0x33);
            }

            if (id == 0xFF00 && chassisId != vehicleChassisId)
            {
                chassisId = vehicleChassisId;
                Console.WriteLine($"{Data.Name}: memory erased, takes the vehicle's chassis id {chassisId}");
            }

            return new byte[] { 0x71, 0x01, (byte)(id >> 8), (byte)id, 0x00 };
        }

        private byte[] RequestDownload(byte[] r)
        {
            if (r.Length < 3)
            {
                return Nrc(0x34, 0x13);
            }

            int sizeLength = r[2] >> 4;
            int addressLength = r[2] & 0x0F;
            if (r.Length != 3 + sizeLength + addressLength || sizeLength == 0 || addressLength == 0)
            {
                return Nrc(0x34, 0x13);
            }

            if (session != 2)
            {
                return Nrc(0x34, 0x22);
            }

            if (unlockedLevel == 0)
            {
                return Nrc(0x34, 0x33);
            }

            // The dataFormatIdentifier in r[1] and the memory address are read past and ignored.
            // Only the size is used. For example, with r[2] = 0x44, bytes 3..6 are the address and
            // bytes 7..10 the size.
            downloadSize = (int)Decode(r.Skip(3 + addressLength).Take(sizeLength).ToArray());
            download = new List<byte>(downloadSize);
            downloadSequence = 1;
            // The length format 0x20 means a two-byte maxNumberOfBlockLength follows, here a fixed
            // 0x0FFF = 4095 bytes, whatever the requested size. The downloaded bytes are only
            // gathered here. Nothing is written to memory.
            return new byte[] { 0x74, 0x20, 0x0F, 0xFF };
        }

        private byte[] TransferData(byte[] r)
        {
            if (download == null)
            {
                return Nrc(0x36, 0x24);
            }

            if (r.Length < 2)
            {
                return Nrc(0x36, 0x13);
            }

            // A block is accepted only with the next expected counter. Repeating the last accepted
            // block gets NRC 0x73 here, whereas ISO 14229-1 answers such a repeat positively
            // without storing it again. Because the counter is a byte, the increment below wraps
            // from 0xFF to 0x00, as the standard's counter does.
            if (r[1] != downloadSequence)
            {
                return Nrc(0x36, 0x73);
            }

            if (download.Count + r.Length - 2 > downloadSize)
            {
                return Nrc(0x36, 0x71);
            }

            download.AddRange(r.Skip(2));
            downloadSequence++;
            return new byte[] { 0x76, r[1] };
        }

        /// <summary>Ends the download; the flashed image names its software part number (the first run of eight or more digits in it, else eight digits of its checksum), which identification reports from then on.</summary>
        private byte[] TransferExit(byte[] r)
        {
            if (download == null)
            {
                return Nrc(0x37, 0x24);
            }

            if (download.Count != downloadSize)
            {
                download = null;
                return Nrc(0x37, 0x72);
            }

            string text = Encoding.ASCII.GetString(download.ToArray());
            var digits = System.Text.RegularExpressions.Regex.Match(text, "[0-9]{8,}");
            string partNumber = digits.Success ? digits.Value.Substring(0, 8) : (BitConverter.ToUInt32(SHA256.HashData(download.ToArray()), 0) % 100000000).ToString("D8");
            values[0xF188] = Encoding.ASCII.GetBytes(partNumber);
            Console.WriteLine($"{Data.Name}: flashed {download.Count} bytes, software part number now {partNumber}");
            download = null;
            return new byte[] { 0x77 };
        }

        private class RoutineRun
        {
            public RoutineRun(RoutineData routine, long startedAt, Dictionary<ushort, long> startValues)
            {
                Routine = routine;
                StartedAt = startedAt;
                StartValues = startValues;
            }

            public RoutineData Routine { get; }

            public long StartedAt { get; }

            public Dictionary<ushort, long> StartValues { get; }

            public long? EndedAt { get; set; }

            public bool Stopped { get; set; }
        }
    }
}
