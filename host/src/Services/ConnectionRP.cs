// Stands in for the Android head project's IConnectionRP service: the phone's own RP1210 link to the dongle, on the project's Vocom II RP1210 client, with ISO 15765-2 transport and ISO 14229 requests done on the phone.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BeldaRen.Interfaces;
using BeldaRen.Model;
using BeldaRen.Models;
using BeldaRen.ViewModels;
using Newtonsoft.Json;
using Torronix.Apis.VciService;
using Torronix.Apis.VciService.Interfaces;
using Torronix.Apis.VciService.SlpParser;
using Torronix.Vocom2Rp1210Client;
using Xamarin.Essentials;

namespace BeldaRen.Host.Services
{
    /// <summary>
    /// The dongle found on the network and one ISO 15765 client (500 kbit/s, channel 1) opened on
    /// it through the Vocom II RP1210 client. The dongle hands the bus's CAN frames through, so the
    /// ISO 15765-2 transport (single frames out; single, first and consecutive frames in, with
    /// the flow control frame set for the ECU) is done here. An ECU is reached by its headers, e.g.
    /// request 18DA00F1 and response 18DAF100: faults are read (UDS 0x19 02 FF) and cleared
    /// (0x14 FFFFFF), live values read by identifier (0x22) and scaled as the PID data set says.
    /// </summary>
    public class ConnectionRP : IConnectionRP
    {
        const string Connected = "Dongle connected";
        const int AnswerMilliseconds = 2000;

        readonly Rp1210OnTcpIp rp1210 = new Rp1210OnTcpIp();
        readonly Dictionary<uint, uint> flowControl = new Dictionary<uint, uint>();
        readonly object exchange = new object();
        short clientId = -1;

        public Task<List<DongleModel>> get_device_list()
        {
            return Task.Run(() =>
            {
                // The dongles announce themselves to one UDP port, which only one finder can hold:
                // where the app has its own finder, the phone asks that one.
                var appFinder = LoginStarter.Factory?.VciDeviceFinder;
                if (appFinder != null)
                {
                    return Dongles(appFinder);
                }

                using (var finder = new VciDeviceFinder(new SlpParser(), App.Log))
                {
                    return Dongles(finder);
                }
            });
        }

        static List<DongleModel> Dongles(IVciDeviceFinder finder)
        {
            return finder.GetConnectedDevices().Select(d => new DongleModel { DongleName = d.DeviceName, IpAddress = d.IP?.ToString() }).ToList();
        }

        public Task<string> ConnectDevice(string ipAddress, string protocol)
        {
            return Task.Run(() =>
            {
                try
                {
                    if (clientId >= 0)
                    {
                        rp1210.ClientDisconnect(clientId);
                    }

                    clientId = rp1210.ClientConnect(0, 0, protocol + ":Baud=500,Channel=1,TCPIPAddress=" + ipAddress + ",UseSSL=False", 16384, 16384, 0);
                    return clientId >= 0 && clientId < 128 ? Connected : "RP1210 error " + clientId;
                }
                catch (Exception ex)
                {
                    clientId = -1;
                    return ex.Message;
                }
            });
        }

        /// <summary>The dongle's firmware version, as its RP1210 detailed version reports it.</summary>
        public string GetEcuinformation(string ipAddress)
        {
            if (clientId < 0 && ConnectDevice(ipAddress, "ISO15765").Result != Connected)
            {
                return null;
            }

            StringBuilder api = new StringBuilder(), dll = new StringBuilder(), firmware = new StringBuilder();
            rp1210.ReadDetailedVersion(clientId, api, dll, firmware);
            return firmware.ToString();
        }

        /// <summary>First frames from the ECU's response header are answered with a flow control frame on its request header.</summary>
        public Task<string> SetFlowcontrol(string txHeader, string rxHeader, string protocol)
        {
            lock (flowControl)
            {
                flowControl[Convert.ToUInt32(rxHeader, 16)] = Convert.ToUInt32(txHeader, 16);
            }

            return Task.FromResult("NOERROR");
        }

        /// <summary>From now on only the frames of the ECU's response header pass the dongle (RP1210 commands 17, then 9).</summary>
        public Task<string> SetMessageFilter(string txHeader, string rxHeader, string protocol)
        {
            return Task.Run(() =>
            {
                short status = rp1210.SendCommand(17, clientId, new byte[0], 0);
                if (status == 0)
                {
                    var filter = new byte[] { 1, 0x1F, 0xFF, 0xFF, 0xFF }.Concat(Word(Convert.ToUInt32(rxHeader, 16))).Concat(new byte[] { 0, 0 }).ToArray();
                    status = rp1210.SendCommand(9, clientId, filter, (short)filter.Length);
                }

                return status == 0 ? "NOERROR" : "RP1210 error " + status;
            });
        }

        /// <summary>The headers of the index-th ECU of that name (29-bit or 11-bit) in the vehicle models the app keeps.</summary>
        public BlockCommunicationModel GetBlockCommunication(string ecu, bool isExtendedId, int index)
        {
            var models = JsonConvert.DeserializeObject<AllModelsRoot>(Preferences.Get("ModelList", ""));
            var ecus = models?.results.SelectMany(m => m.sub_models).SelectMany(s => s.ecus)
                              .Where(e => string.Equals(e.name, ecu, StringComparison.OrdinalIgnoreCase) && (e.tx_header.Length > 4) == isExtendedId)
                              .ToList();
            var found = ecus != null && index < ecus.Count ? ecus[index] : null;
            return found == null ? null : new BlockCommunicationModel { txHeader = found.tx_header, rxHeader = found.rx_header, protocol = found.protocol.name };
        }

        /// <summary>Each fault as its code (SAE J2012) and "Active|Inactive:LampOn|LampOff" from its status byte (test failed, warning indicator).</summary>
        public Task<ReadDtcResponseModel> ReadDtc(string readDtcIndex, string txHeader, string rxHeader, string protocol)
        {
            return Task.Run(() =>
            {
                var answer = Request(txHeader, rxHeader, new byte[] { 0x19, 0x02, 0xFF });
                if (answer == null || answer[0] != 0x59)
                {
                    return new ReadDtcResponseModel { status = Error(answer), dtcs = new string[0, 2] };
                }

                var dtcs = new string[(answer.Length - 3) / 4, 2];
                for (int i = 0; i < dtcs.GetLength(0); i++)
                {
                    byte high = answer[3 + i * 4], middle = answer[4 + i * 4], status = answer[6 + i * 4];
                    dtcs[i, 0] = "PCBU"[high >> 6] + ((high >> 4) & 3).ToString() + (high & 0xF).ToString("X") + middle.ToString("X2");
                    dtcs[i, 1] = ((status & 0x01) != 0 ? "Active" : "Inactive") + ":" + ((status & 0x80) != 0 ? "LampOn" : "LampOff");
                }

                return new ReadDtcResponseModel { status = "NO_ERROR", dtcs = dtcs, noofdtc = (ushort)dtcs.GetLength(0) };
            });
        }

        public Task<string> ClearDtc(string clearDtcIndex, string txHeader, string rxHeader, string protocol)
        {
            return Task.Run(() =>
            {
                var answer = Request(txHeader, rxHeader, new byte[] { 0x14, 0xFF, 0xFF, 0xFF });
                return answer != null && answer[0] == 0x54 ? "NOERROR" : Error(answer);
            });
        }

        /// <summary>
        /// Each parameter's code is its data identifier; its value is the number at byte_position
        /// of the data (length bytes, big-endian; bits start_bit_position to end_bit_position when
        /// bitcoded), times resolution, plus offset.
        /// </summary>
        public Task<ObservableCollection<ReadPidPresponseModel>> ReadPid(ObservableCollection<Code> pids, string txHeader, string rxHeader, string protocol)
        {
            return Task.Run(() =>
            {
                var values = new ObservableCollection<ReadPidPresponseModel>();
                foreach (var pid in pids)
                {
                    ushort did = Convert.ToUInt16(pid.code, 16);
                    var answer = Request(txHeader, rxHeader, new byte[] { 0x22, (byte)(did >> 8), (byte)did });
                    if (answer == null || answer[0] != 0x62)
                    {
                        values.Add(new ReadPidPresponseModel { pidNumber = pid.id, Status = Error(answer) });
                        continue;
                    }

                    var data = answer.Skip(3 + pid.byte_position).Take(pid.length > 0 ? pid.length : int.MaxValue);
                    ulong raw = data.Aggregate(0UL, (value, b) => (value << 8) | b);
                    if (pid.bitcoded)
                    {
                        raw = (raw >> pid.start_bit_position) & ((1UL << (pid.end_bit_position - pid.start_bit_position + 1)) - 1);
                    }

                    double scaled = raw * (pid.resolution == 0 ? 1 : pid.resolution) + pid.offset;
                    values.Add(new ReadPidPresponseModel { pidNumber = pid.id, Status = "NOERROR", responseValue = Math.Round(scaled, 3).ToString(CultureInfo.InvariantCulture) });
                }

                return values;
            });
        }

        /// <summary>
        /// Sends a request of up to 7 bytes as a single frame and returns the ECU's answer to it
        /// (after any "response pending"), or null when none comes in time.
        /// </summary>
        byte[] Request(string txHeader, string rxHeader, byte[] request)
        {
            uint tx = Convert.ToUInt32(txHeader, 16), rx = Convert.ToUInt32(rxHeader, 16);
            lock (exchange)
            {
                var buffer = new byte[64];
                while (rp1210.ReadMessage(clientId, buffer, (short)buffer.Length, 0) > 0)
                {
                }

                Send(tx, new[] { (byte)request.Length }.Concat(request).ToArray());
                var received = new List<byte>();
                int length = 0;
                var clock = Stopwatch.StartNew();
                while (clock.ElapsedMilliseconds < AnswerMilliseconds)
                {
                    int read = rp1210.ReadMessage(clientId, buffer, (short)buffer.Length, 0);
                    if (read <= 0)
                    {
                        Thread.Sleep(2);
                        continue;
                    }

                    // [time stamp 4][indication][CAN type][identifier 4][data]
                    uint id = (uint)((buffer[6] << 24) | (buffer[7] << 16) | (buffer[8] << 8) | buffer[9]);
                    var frame = buffer.Skip(10).Take(read - 10).ToArray();
                    if (id != rx || frame.Length == 0)
                    {
                        continue;
                    }

                    switch (frame[0] >> 4)
                    {
                        case 0:
                            length = frame[0] & 0xF;
                            received = frame.Skip(1).Take(length).ToList();
                            break;
                        case 1:
                            length = ((frame[0] & 0xF) << 8) | frame[1];
                            received = frame.Skip(2).ToList();
                            uint flowControlHeader;
                            lock (flowControl)
                            {
                                if (!flowControl.TryGetValue(rx, out flowControlHeader))
                                {
                                    return null;
                                }
                            }

                            Send(flowControlHeader, new byte[] { 0x30, 0x00, 0x00 });
                            break;
                        case 2:
                            received.AddRange(frame.Skip(1));
                            break;
                    }

                    if (length > 0 && received.Count >= length)
                    {
                        var answer = received.Take(length).ToArray();
                        if (answer.Length == 3 && answer[0] == 0x7F && answer[2] == 0x78)
                        {
                            clock.Restart();
                            length = 0;
                            continue;
                        }

                        return answer;
                    }
                }

                return null;
            }
        }

        void Send(uint header, byte[] data)
        {
            var message = new byte[] { 1 }.Concat(Word(header)).Concat(data).Concat(new byte[8 - data.Length]).ToArray();
            rp1210.SendMessage(clientId, message, (short)message.Length, 0, 1);
        }

        static byte[] Word(uint value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        static string Error(byte[] answer)
        {
            return answer == null ? "TIMEOUT" : answer[0] == 0x7F ? "NRC_" + answer[2].ToString("X2") : "ERROR";
        }
    }
}
