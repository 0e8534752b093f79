// Stands in for one RP1210 client inside the Vocom II dongle: its protocol and bus speed, message filters, echo, and the RP1210 message layouts of CAN, ISO 15765 and J1939.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace Vehicle
{
    public class Rp1210Client
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        private readonly Link link;
        private readonly List<byte[]> filters = new List<byte[]>();
        private bool passAll;
        private bool echo;

        private Rp1210Client(Link link, int id, string protocol, int baudKbit, int channel)
        {
            this.link = link;
            Id = id;
            Protocol = protocol;
            BaudKbit = baudKbit;
            Channel = channel;
        }

        public int Id { get; }

        public string Protocol { get; }

        public int BaudKbit { get; private set; }

        public int Channel { get; }

        public bool IsCan => Protocol == "CAN" || Protocol == "ISO15765";

        /// <summary>
        /// A client starts with all filters discarding (RP1210), until it opens them with commands 3, 4, 5 or 9.
        /// Parses the connect string the client sends, e.g. "ISO15765:Baud=500,Channel=1"; the dongle has two CAN channels
        /// (J1939, CAN and ISO 15765 on each) and J1708. Returns null with the RP1210 error code for what it does not have.
        /// </summary>
        public static Rp1210Client Connect(Link link, int id, string connectString, int defaultBaud, out uint returnValue)
        {
            string[] parts = connectString.Split(':', 2);
            string protocol = parts[0].ToUpperInvariant();
            var settings = (parts.Length > 1 ? parts[1] : string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split('=', 2)).Where(p => p.Length == 2).ToDictionary(p => p[0].Trim().ToLowerInvariant(), p => p[1].Trim());
            int channel = settings.TryGetValue("channel", out string c) ? int.Parse(c) : 1;
            int baud = defaultBaud;
            if (settings.TryGetValue("baud", out string b) && int.TryParse(b, out int parsed))
            {
                baud = parsed;
            }

            returnValue = 0;
            if (!new[] { "CAN", "ISO15765", "J1939", "J1708" }.Contains(protocol))
            {
                returnValue = 136; // ERR_INVALID_PROTOCOL
                return null;
            }

            if (channel < 1 || channel > 2 || link.Clients.ContainsKey(id))
            {
                returnValue = link.Clients.ContainsKey(id) ? 130u : 136u; // client already connected / no such channel
                return null;
            }

            return new Rp1210Client(link, id, protocol, baud, channel);
        }

        /// <summary>RP1210_SendMessage: CAN and ISO 15765 [CAN type][identifier, 4 bytes][data]; J1939 [PGN, 3 bytes LSB first][priority][source][destination][data].</summary>
        public void Transmit(byte[] message, CanBus bus)
        {
            if (IsCan && message.Length >= 5)
            {
                uint id = (uint)((message[1] << 24) | (message[2] << 16) | (message[3] << 8) | message[4]);
                bus.Transmit(this, id, message.Skip(5).ToArray());
            }
            else if (Protocol == "J1939" && message.Length >= 6)
            {
                int pgn = message[0] | (message[1] << 8) | (message[2] << 16);
                bus.TransmitJ1939(this, pgn, message[3], message[4], message[5], message.Skip(6).ToArray());
            }
        }

        /// <summary>RP1210_SendCommand: filters, echo, bus speeds, flow control, address claim; the data goes back to the client as the command buffer.</summary>
        public uint Command(int number, byte[] data)
        {
            lock (filters)
            {
                switch (number)
                {
                    case 3: // set all filter states to pass
                        passAll = true;
                        return 0;
                    case 17: // set all filter states to discard
                        passAll = false;
                        filters.Clear();
                        return 0;
                    case 4: // J1939 filter [flags][PGN 3][priority][source][destination]
                    case 5: // CAN filter [type][mask 4][header 4]
                    case 9: // ISO 15765 filter [type][mask 4][header 4][extension mask][extension header]
                        if ((number == 4 && (Protocol != "J1939" || data.Length < 7)) || (number != 4 && (!IsCan || data.Length < 9)))
                        {
                            return 143;
                        }

                        filters.Add(data.Take(number == 4 ? 7 : 9).Prepend((byte)number).ToArray());
                        return 0;
                    case 7: // J1708 MID filter
                    case 15: // J1708 mode
                    case 25: // J1939 filter type
                    case 19: // protect J1939 address
                    case 34: // set ISO 15765 flow control
                    case 35: // clear ISO 15765 flow control
                    case 305: // J1708 baud
                        return 0;
                    case 16: // echo transmitted messages
                        echo = data.Length > 0 && data[0] == 1;
                        return 0;
                    case 37: // set J1939 baud
                    case 38: // set ISO 15765 baud
                        int[] bauds = { 0, 0, 0, 0, 125, 250, 500, 1000 };
                        if (data.Length == 0 || data[0] >= bauds.Length || bauds[data[0]] == 0)
                        {
                            return 143;
                        }

                        BaudKbit = bauds[data[0]];
                        return 0;
                    case 45: // get protocol connection speed, as text
                        byte[] speed = Encoding.ASCII.GetBytes((Protocol == "J1708" ? BaudKbit : BaudKbit * 1000).ToString());
                        Array.Clear(data);
                        Array.Copy(speed, data, Math.Min(speed.Length, data.Length));
                        return 0;
                    case 48: // wireless state: the dongle is on WLAN
                        if (data.Length > 0)
                        {
                            data[0] = 1;
                        }

                        return 0;
                    default:
                        return 143; // ERR_COMMAND_NOT_SUPPORTED
                }
            }
        }

        /// <summary>A CAN frame heard on the bus, as RP1210 reads it: [time stamp 4][ISO 15765: indication 0 | echo on: 0][CAN type][identifier 4][data].</summary>
        public void DeliverCan(uint id, byte[] data)
        {
            if (!IsCan || !Passes(f => f[0] != 4 && (id & Word(f, 2)) == (Word(f, 6) & Word(f, 2))))
            {
                return;
            }

            var message = new List<byte>(TimeStamp());
            if (Protocol == "ISO15765" || echo)
            {
                message.Add(0);
            }

            message.Add(1);
            message.AddRange(DongleServer.BigEndian(id, 4));
            message.AddRange(data);
            link.Send(Id, Vehicle.Command.ReadMessage, message.ToArray());
        }

        /// <summary>A J1939 message (transport protocol done by the dongle), as RP1210 reads it: [time stamp 4][PGN 3, LSB first][priority][source][destination][data].</summary>
        public void DeliverJ1939(int pgn, byte priority, byte source, byte destination, byte[] data)
        {
            if (Protocol != "J1939" || !Passes(f => f[0] == 4 && Matches(f, pgn, priority, source, destination)))
            {
                return;
            }

            var message = new List<byte>(TimeStamp());
            if (echo)
            {
                message.Add(0);
            }

            message.AddRange(new[] { (byte)pgn, (byte)(pgn >> 8), (byte)(pgn >> 16), priority, source, destination });
            message.AddRange(data);
            link.Send(Id, Vehicle.Command.ReadMessage, message.ToArray());
        }

        private static bool Matches(byte[] f, int pgn, byte priority, byte source, byte destination)
        {
            byte flags = f[1];
            return ((flags & 1) == 0 || (f[2] | (f[3] << 8) | (f[4] << 16)) == pgn)
                && ((flags & 2) == 0 || f[5] == priority)
                && ((flags & 4) == 0 || f[6] == source)
                && ((flags & 8) == 0 || f[7] == destination);
        }

        private bool Passes(Func<byte[], bool> filter)
        {
            lock (filters)
            {
                return passAll || filters.Any(filter);
            }
        }

        private static uint Word(byte[] f, int at) => (uint)((f[at] << 24) | (f[at + 1] << 16) | (f[at + 2] << 8) | f[at + 3]);

        private static byte[] TimeStamp() => DongleServer.BigEndian((uint)Clock.ElapsedMilliseconds, 4);
    }
}
