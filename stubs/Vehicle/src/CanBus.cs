// Stands in for the vehicle's two CAN buses (diagnostics with ISO 15765, J1939 backbone), each on a dongle channel at its speed, and the ISO 15765-2 transport of its ECUs: 29-bit normal fixed addressing (0x18DA/0x18DB + target + source), segmentation and flow control both ways.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Vehicle
{
    /// <summary>
    /// Routes traffic between RP1210 clients and simulated ECUs. A tester's 29-bit frame reaches
    /// ECUs only when its prefix is the physical base or its functional neighbour (prefix + 1); a
    /// physical frame goes to the ECU whose address is the target byte, while a functional frame to
    /// 0xFF or 0x33 goes to every ECU. Each ECU-and-tester pair gets one lazily created
    /// IsoTpChannel that reassembles the request, passes it to UdsEcu.Handle and segments the
    /// answer back through SendFrame. J1939 frames go to J1939Nodes instead. A client sends and
    /// hears only when its channel and baud rate match those of the bus.
    /// </summary>
    public class CanBus
    {
        private const uint PhysicalBase = 0x18DA;
        private const byte Padding = 0xAA;
        private readonly List<Rp1210Client> clients = new List<Rp1210Client>();
        private readonly Dictionary<(byte Ecu, byte Tester), IsoTpChannel> channels = new Dictionary<(byte, byte), IsoTpChannel>();
        private readonly BusData can;
        private readonly BusData j1939;

        public CanBus(VehicleData data)
        {
            can = data.Can;
            j1939 = data.J1939;
            Ecus = data.Ecus.Select(e => new UdsEcu(e, data.Vin, data.ChassisId)).ToList();
            J1939 = new J1939Nodes(this, Ecus.Where(e => e.Data.J1939Address.HasValue).ToList(), data.Vin);
        }

        public List<UdsEcu> Ecus { get; }

        public J1939Nodes J1939 { get; }

        public void Add(Rp1210Client client)
        {
            lock (clients) clients.Add(client);
        }

        public void Remove(Rp1210Client client)
        {
            lock (clients) clients.Remove(client);
        }

        public List<Rp1210Client> Clients()
        {
            lock (clients) return clients.ToList();
        }

        /// <summary>A frame a tester sends; ECUs on this bus hear it when the tester's bus speed is the bus's.</summary>
        public void Transmit(Rp1210Client sender, uint id, byte[] data)
        {
            if (!On(sender, can) || data.Length == 0)
            {
                return;
            }

            uint prefix = id >> 16;
            if ((prefix & ~1u) != PhysicalBase)
            {
                return;
            }

            bool functional = (prefix & 1) == 1;
            byte target = (byte)(id >> 8);
            byte tester = (byte)id;
            foreach (var ecu in Ecus.Where(e => functional ? target == 0xFF || target == 0x33 : target == e.Address))
            {
                Channel(ecu, tester).Receive(data, functional);
            }
        }

        public void TransmitJ1939(Rp1210Client sender, int pgn, byte priority, byte source, byte destination, byte[] data)
        {
            if (On(sender, j1939))
            {
                J1939.Receive(pgn, source, destination, data);
            }
        }

        /// <summary>A frame an ECU puts on the bus: every CAN and ISO 15765 client at the bus's speed hears it.</summary>
        public void SendFrame(uint id, byte[] data)
        {
            foreach (var client in Clients().Where(c => c.IsCan && On(c, can)))
            {
                client.DeliverCan(id, data);
            }
        }

        public void SendJ1939(int pgn, byte priority, byte source, byte destination, byte[] data)
        {
            foreach (var client in Clients().Where(c => c.Protocol == "J1939" && On(c, j1939)))
            {
                client.DeliverJ1939(pgn, priority, source, destination, data);
            }
        }

        /// <summary>A client hears a bus and is heard on it when it is on the bus's channel at the bus's speed.</summary>
        private static bool On(Rp1210Client client, BusData bus) => client.Channel == bus.Channel && client.BaudKbit == bus.BaudKbit;

        private IsoTpChannel Channel(UdsEcu ecu, byte tester)
        {
            lock (channels)
            {
                if (!channels.TryGetValue((ecu.Address, tester), out var channel))
                {
                    channel = new IsoTpChannel(this, ecu, tester);
                    channels[(ecu.Address, tester)] = channel;
                }

                return channel;
            }
        }

        /// <summary>ISO 15765-2 between one ECU and one tester address.</summary>
        private class IsoTpChannel
        {
            private readonly CanBus bus;
            private readonly UdsEcu ecu;
            private readonly byte tester;
            private readonly object sync = new object();
            private List<byte> received;
            private int receiveLength;
            private byte nextReceiveSequence;
            private byte[] sending;
            private int sent;
            private byte sendSequence;

            public IsoTpChannel(CanBus bus, UdsEcu ecu, byte tester)
            {
                this.bus = bus;
                this.ecu = ecu;
                this.tester = tester;
            }

            private uint ResponseId => (PhysicalBase << 16) | ((uint)tester << 8) | ecu.Address;

            public void Receive(byte[] frame, bool functional)
            {
                byte[] request = null;
                lock (sync)
                {
                    switch (frame[0] >> 4)
                    {
                        case 0: // single frame
                            int length = frame[0] & 0x0F;
                            if (length > 0 && length < frame.Length)
                            {
                                request = frame.Skip(1).Take(length).ToArray();
                            }

                            break;
                        case 1 when !functional: // first frame: answered with a flow control, clear to send, no block limit, no gap
                            receiveLength = ((frame[0] & 0x0F) << 8) | frame[1];
                            received = frame.Skip(2).Take(Math.Min(6, receiveLength)).ToList();
                            nextReceiveSequence = 1;
                            bus.SendFrame(ResponseId, Pad(new byte[] { 0x30, 0x00, 0x00 }));
                            break;
                        case 2 when received != null: // consecutive frame
                            if ((frame[0] & 0x0F) != nextReceiveSequence)
                            {
                                received = null; // wrong sequence number: the reception is dropped
                                break;
                            }

                            nextReceiveSequence = (byte)((nextReceiveSequence + 1) & 0x0F);
                            received.AddRange(frame.Skip(1).Take(receiveLength - received.Count));
                            if (received.Count == receiveLength)
                            {
                                request = received.ToArray();
                                received = null;
                            }

                            break;
                        case 3 when sending != null: // flow control from the tester for a segmented answer
                            if ((frame[0] & 0x0F) == 0)
                            {
                                byte blockSize = frame.Length > 1 ? frame[1] : (byte)0;
                                byte separation = frame.Length > 2 ? frame[2] : (byte)0;
                                Task.Run(() => SendBlock(blockSize, separation));
                            }
                            else if ((frame[0] & 0x0F) == 2)
                            {
                                sending = null; // overflow: abort
                            }

                            break;
                    }
                }

                if (request != null)
                {
                    byte[] response = ecu.Handle(request, functional);
                    if (response != null)
                    {
                        Send(response);
                    }
                }
            }

            private void Send(byte[] response)
            {
                lock (sync)
                {
                    if (response.Length <= 7)
                    {
                        bus.SendFrame(ResponseId, Pad(new[] { (byte)response.Length }.Concat(response).ToArray()));
                        return;
                    }

                    sending = response;
                    sent = 6;
                    sendSequence = 1;
                    bus.SendFrame(ResponseId, new[] { (byte)(0x10 | (response.Length >> 8)), (byte)response.Length }.Concat(response.Take(6)).ToArray());
                }
            }

            private void SendBlock(byte blockSize, byte separation)
            {
                // Any separation time above 0x7F gives a 1 ms gap in this stub, unlike ISO
                // 15765-2, where 0xF1 to 0xF9 mean 100 to 900 microseconds and the other reserved
                // values are treated as 127 ms.
                int gapMs = separation <= 0x7F ? separation : 1;
                for (int count = 0; blockSize == 0 || count < blockSize; count++)
                {
                    lock (sync)
                    {
                        if (sending == null)
                        {
                            return;
                        }

                        var frame = new[] { (byte)(0x20 | sendSequence) }.Concat(sending.Skip(sent).Take(7)).ToArray();
                        sent += 7;
                        sendSequence = (byte)((sendSequence + 1) & 0x0F);
                        bus.SendFrame(ResponseId, Pad(frame));
                        if (sent >= sending.Length)
                        {
                            sending = null;
                            return;
                        }
                    }

                    if (gapMs > 0)
                    {
                        Thread.Sleep(gapMs);
                    }
                }
            }

            private static byte[] Pad(byte[] frame) => frame.Concat(Enumerable.Repeat(Padding, 8 - frame.Length)).ToArray();
        }
    }
}
