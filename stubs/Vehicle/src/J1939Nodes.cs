// Stands in for the ECUs' SAE J1939 side: address claim, identification (VIN, component, software), diagnostic messages DM1/DM2/DM6/DM12/DM23/DM27/DM28/DM29 and clearing (DM3, DM11), answered to request PGN 0xEA00, and the periodic EEC1 and DM1 broadcasts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Vehicle
{
    public class J1939Nodes
    {
        private const int Request = 0xEA00, Acknowledgement = 0xE800, AddressClaimed = 0xEE00, Vin = 0xFEEC, ComponentId = 0xFEEB, SoftwareId = 0xFEDA;
        private const int Dm1 = 0xFECA, Dm2 = 0xFECB, Dm3 = 0xFECC, Dm6 = 0xFECF, Dm11 = 0xFED3, Dm12 = 0xFED4, Dm23 = 0xFDB5, Dm27 = 0xFD82, Dm28 = 0xFD80, Dm29 = 0x9E00;
        private readonly CanBus bus;
        private readonly List<UdsEcu> ecus;
        private readonly Dictionary<UdsEcu, List<J1939FaultData>> faults;
        private readonly string vin;

        public J1939Nodes(CanBus bus, List<UdsEcu> ecus, string vin)
        {
            this.bus = bus;
            this.ecus = ecus;
            this.vin = vin;
            faults = ecus.ToDictionary(e => e, e => e.Data.J1939Faults.ToList());
            new Thread(Broadcast) { IsBackground = true, Name = "J1939 broadcast" }.Start();
        }

        public void Receive(int pgn, byte source, byte destination, byte[] data)
        {
            if (pgn != Request || data.Length < 3)
            {
                return;
            }

            int requested = data[0] | (data[1] << 8) | (data[2] << 16);
            foreach (var ecu in ecus.Where(e => destination == 0xFF || destination == e.Data.J1939Address))
            {
                byte address = (byte)ecu.Data.J1939Address.Value;
                byte[] answer = Answer(ecu, requested, source, out bool acknowledge);
                Console.WriteLine($"{ecu.Data.Name} J1939: request {requested:X4} from {source:X2} -> {(answer == null ? (acknowledge ? "ACK" : destination == 0xFF ? "(none)" : "NACK") : Hex.Of(answer))}");
                if (answer != null)
                {
                    bool pdu1 = (requested >> 8 & 0xFF) < 0xF0;
                    bus.SendJ1939(requested, 6, address, pdu1 && destination != 0xFF ? source : (byte)0xFF, answer);
                }
                else if (acknowledge || destination != 0xFF)
                {
                    byte control = acknowledge ? (byte)0 : (byte)1;
                    bus.SendJ1939(Acknowledgement, 6, address, 0xFF, new byte[] { control, 0xFF, 0xFF, 0xFF, source, (byte)requested, (byte)(requested >> 8), (byte)(requested >> 16) });
                }
            }
        }

        private byte[] Answer(UdsEcu ecu, int pgn, byte requester, out bool acknowledge)
        {
            acknowledge = false;
            string Ascii(ushort did) => Encoding.ASCII.GetString(ecu.Read(did) ?? Array.Empty<byte>());
            lock (faults)
            {
                var list = faults[ecu];
                switch (pgn)
                {
                    case AddressClaimed: return Name(ecu);
                    case Vin: return Encoding.ASCII.GetBytes(Ascii(0xF190) + "*");
                    case ComponentId: return Encoding.ASCII.GetBytes($"MDE*{Ascii(0xF187)}*{Ascii(0xF18C)}*{ecu.Data.Name}*");
                    case SoftwareId: return new byte[] { 1 }.Concat(Encoding.ASCII.GetBytes(Ascii(0xF188) + "*")).ToArray();
                    case Dm1: return Dm(list.Where(f => f.State == "active"));
                    case Dm2: return Dm(list.Where(f => f.State == "previous"));
                    case Dm27: return Dm(list.Where(f => f.State == "pending"));
                    // Its faults light the amber warning lamp, not the MIL: none is emission-related, so the emission-related lists are empty.
                    case Dm6: case Dm12: case Dm23: case Dm28: return Dm(Enumerable.Empty<J1939FaultData>());
                    case Dm29: // regulated DTC counts: emission-related pending, all pending, MIL-on, previously MIL-on, permanent
                        return new byte[] { 0, (byte)list.Count(f => f.State == "pending"), 0, 0, 0, 0xFF, 0xFF, 0xFF };
                    case Dm11: // clear active (and with them all diagnostic data)
                        list.Clear();
                        acknowledge = true;
                        return null;
                    case Dm3: // clear previously active
                        list.RemoveAll(f => f.State == "previous");
                        acknowledge = true;
                        return null;
                    default: return null;
                }
            }
        }

        /// <summary>DM1-style message: lamps (amber warning while a fault is active), then per fault SPN (19 bits), FMI and occurrence count; none gives four zero bytes.</summary>
        private static byte[] Dm(IEnumerable<J1939FaultData> list)
        {
            var items = list.ToList();
            var message = new List<byte> { (byte)(items.Count > 0 ? 0x04 : 0x00), 0xFF };
            foreach (var fault in items)
            {
                message.AddRange(new[] { (byte)fault.Spn, (byte)(fault.Spn >> 8), (byte)(((fault.Spn >> 16) & 0x07) << 5 | (fault.Fmi & 0x1F)), (byte)(fault.Oc & 0x7F) });
            }

            if (items.Count == 0)
            {
                message.AddRange(new byte[] { 0, 0, 0, 0, 0xFF, 0xFF });
            }

            return message.ToArray();
        }

        /// <summary>The 64-bit NAME: identity number from the serial number, function from the address, industry group on-highway, arbitrary-address capable.</summary>
        private static byte[] Name(UdsEcu ecu)
        {
            ulong identity = BitConverter.ToUInt32(SHA256.HashData(ecu.Read(0xF18C) ?? Array.Empty<byte>()), 0) & 0x1FFFFF;
            ulong name = identity | (0x123UL << 21) | ((ulong)(byte)ecu.Data.J1939Address.Value << 40) | (1UL << 60) | (1UL << 63);
            return BitConverter.GetBytes(name);
        }

        /// <summary>EEC1 of the engine every 100 ms (engine speed from its UDS value 0xF40C, rpm x 4) and every node's DM1 every second.</summary>
        private void Broadcast()
        {
            for (long tick = 0; ; tick++)
            {
                Thread.Sleep(100);
                foreach (var ecu in ecus)
                {
                    byte address = (byte)ecu.Data.J1939Address.Value;
                    byte[] speed = ecu.Read(0xF40C);
                    if (address == 0 && speed != null)
                    {
                        int raw = (int)(((speed[0] << 8) | speed[1]) / 4.0 * 8);
                        bus.SendJ1939(0xF004, 3, address, 0xFF, new byte[] { 0xF0, 0x7D, 0x82, (byte)raw, (byte)(raw >> 8), 0xFF, 0xF0, 0x7D });
                    }

                    if (tick % 10 == 0)
                    {
                        byte[] dm1;
                        lock (faults) dm1 = Dm(faults[ecu].Where(f => f.State == "active"));
                        bus.SendJ1939(Dm1, 6, address, 0xFF, dm1);
                    }
                }
            }
        }
    }
}
