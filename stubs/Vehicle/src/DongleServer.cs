// Stands in for the Vocom II dongle's RP1210-over-TCP service: plain TCP (one link per RP1210 client) and TLS with the dongle's authentication handshake (all clients on one link).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace Vehicle
{
    public enum Command : uint { ClientConnect = 1, ClientDisconnect = 2, SendMessage = 3, ReadMessage = 4, ReadDetailedVersion = 5, SendCommand = 6, GetHardwareStatus = 7, Ioctl = 8 }

    public class DongleServer
    {
        private const byte AuthProtocolVersion = 4;
        private readonly VehicleData data;
        private readonly CanBus bus;
        private readonly X509Certificate2 certificate;
        private int links;

        public DongleServer(VehicleData data, CanBus bus)
        {
            this.data = data;
            this.bus = bus;
            // The dongle's TLS certificate, made at start: the client checks that the handshake's certificate is the one of the TLS link.
            using var key = RSA.Create(2048);
            var request = new CertificateRequest($"CN={data.Dongle.SerialNumber}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using var made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            certificate = X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
        }

        /// <summary>Idle while no RP1210 client is connected, else Diagnosis (as the SLP announcements report it).</summary>
        public bool InUse => Volatile.Read(ref links) > 0;

        public void Listen(IPEndPoint endPoint, bool tls)
        {
            var listener = new TcpListener(endPoint);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var socket = listener.AcceptTcpClient();
                    socket.NoDelay = true;
                    new Thread(() => Serve(socket, tls)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        private void Serve(TcpClient socket, bool tls)
        {
            var link = new Link(tls);
            Interlocked.Increment(ref links);
            try
            {
                Stream stream = socket.GetStream();
                if (tls)
                {
                    var ssl = new SslStream(stream, false);
                    ssl.AuthenticateAsServer(certificate, false, System.Security.Authentication.SslProtocols.Tls12, false);
                    stream = ssl;
                    if (!Authenticate(stream))
                    {
                        Console.WriteLine("TLS link: authentication refused");
                        return;
                    }
                }

                link.Start(stream);
                while (true)
                {
                    byte[] message = link.Read();
                    if (message == null)
                    {
                        return;
                    }

                    Handle(link, message);
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException || e is System.Security.Authentication.AuthenticationException)
            {
                Console.WriteLine($"Link closed: {e.Message}");
            }
            finally
            {
                foreach (var client in link.Clients.Values)
                {
                    bus.Remove(client);
                }

                Interlocked.Decrement(ref links);
                link.Close();
                socket.Close();
            }
        }

        /// <summary>
        /// The dongle's side of the handshake: the client's init request (version, type, length, mode), the dongle's
        /// signed nonce with its certificate, firmware and serial number, then the authentication server's answer as the
        /// client relays it. The dongle signs nonce | firmware | serial number with its certificate's RSA key; the answer is
        /// accepted when its status is 0, its nonce is the dongle's and the service signed nonce | status | dt | time with
        /// the ECDSA key of the certificate it sends.
        /// </summary>
        private bool Authenticate(Stream stream)
        {
            byte[] init = Link.ReadExactly(stream, 5);
            if (init == null || init[0] != AuthProtocolVersion || init[4] != 1)
            {
                return false;
            }

            uint nonce = (uint)RandomNumberGenerator.GetInt32(int.MaxValue);
            byte[] serial = Encoding.ASCII.GetBytes(data.Dongle.SerialNumber);
            byte[] firmware = Encoding.ASCII.GetBytes(data.Dongle.Firmware);
            byte[] der = certificate.RawData;
            var body = new List<byte>();
            byte[] signed = certificate.GetRSAPrivateKey().SignData(BigEndian(nonce, 4).Concat(firmware).Concat(serial).ToArray(), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            body.AddRange(BigEndian(1, 2));
            body.AddRange(BigEndian((uint)signed.Length, 2));
            body.AddRange(signed);
            body.AddRange(BigEndian(nonce, 4));
            body.AddRange(BigEndian((uint)der.Length, 2));
            body.AddRange(der);
            body.AddRange(BigEndian((uint)firmware.Length, 2));
            body.AddRange(firmware);
            body.AddRange(BigEndian((uint)serial.Length, 2));
            body.AddRange(serial);
            var reply = new List<byte> { AuthProtocolVersion, 1 };
            reply.AddRange(BigEndian((uint)(body.Count + 4), 2));
            reply.AddRange(body);
            stream.Write(reply.ToArray());

            byte[] header = Link.ReadExactly(stream, 4);
            if (header == null)
            {
                return false;
            }

            byte[] token = Link.ReadExactly(stream, ((header[2] << 8) | header[3]) - 4);
            if (token == null || token.Length < 4)
            {
                return false;
            }

            int at = 2;
            int signLength = (token[at] << 8) | token[at + 1];
            byte[] signature = token.Skip(at + 2).Take(signLength).ToArray();
            at += 2 + signLength;
            uint answeredNonce = (uint)((token[at] << 24) | (token[at + 1] << 16) | (token[at + 2] << 8) | token[at + 3]);
            at += 4;
            int certificateLength = (token[at] << 8) | token[at + 1];
            string serviceCertificate = Encoding.ASCII.GetString(token, at + 2, certificateLength);
            at += 2 + certificateLength;
            at += 2 + ((token[at] << 8) | token[at + 1]);
            byte status = token[at];
            byte[] answered = token.Skip(at).Take(13).ToArray();
            using var service = X509Certificate2.CreateFromPem(serviceCertificate);
            bool signedByService = service.GetECDsaPublicKey()?.VerifyData(BigEndian(answeredNonce, 4).Concat(answered).ToArray(), signature, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence) == true;
            return status == 0 && answeredNonce == nonce && signedByService;
        }

        private void Handle(Link link, byte[] message)
        {
            int clientId = (message[4] << 8) | message[5];
            var command = (Command)(uint)((message[6] << 24) | (message[7] << 16) | (message[8] << 8) | message[9]);
            byte[] payload = message.Skip(10).ToArray();
            link.Clients.TryGetValue(clientId, out var client);
            switch (command)
            {
                case Command.ClientConnect:
                    string protocol = Encoding.Latin1.GetString(payload, 2, payload.Length - 2);
                    var connected = Rp1210Client.Connect(link, clientId, protocol, data.Can.BaudKbit, out uint returnValue);
                    if (connected != null)
                    {
                        link.Clients[clientId] = connected;
                        bus.Add(connected);
                    }

                    Console.WriteLine($"ClientConnect {clientId} \"{protocol}\" -> {returnValue}");
                    link.Send(clientId, command, BigEndian(returnValue, 4));
                    break;
                case Command.ClientDisconnect:
                    if (client != null)
                    {
                        link.Clients.TryRemove(clientId, out _);
                        bus.Remove(client);
                    }

                    link.Send(clientId, command, Array.Empty<byte>());
                    break;
                case Command.SendMessage:
                    client?.Transmit(payload, bus);
                    link.Send(clientId, command, BigEndian(client == null ? 129u : 0u, 4));
                    break;
                case Command.ReadDetailedVersion:
                    link.Send(clientId, command, Encoding.Latin1.GetBytes(data.Dongle.Firmware));
                    break;
                case Command.SendCommand:
                    int number = (payload[0] << 8) | payload[1];
                    byte[] commandData = payload.Skip(2).ToArray();
                    uint result = client == null ? 129u : client.Command(number, commandData);
                    if (result != 0)
                    {
                        Console.WriteLine($"SendCommand {number} [{Hex.Of(commandData)}] on {clientId} -> {result}");
                    }

                    link.Send(clientId, command, BigEndian(result, 4).Concat(commandData).ToArray());
                    break;
                case Command.GetHardwareStatus:
                    link.Send(clientId, command, HardwareStatus());
                    break;
                case Command.Ioctl:
                    link.Send(clientId, command, payload.Take(4).ToArray());
                    break;
                default:
                    Console.WriteLine($"Unknown RP1210 command {(uint)command} from client {clientId}");
                    break;
            }
        }

        /// <summary>RP1210C hardware status: device located and in use, then per protocol (J1939, J1708, CAN, ISO 15765) its number of clients.</summary>
        private byte[] HardwareStatus()
        {
            var status = new byte[20];
            var clients = bus.Clients();
            status[0] = (byte)(0x01 | (clients.Count > 0 ? 0x02 : 0));
            string[] order = { "J1939", "J1708", "CAN", "ISO15765" };
            for (int i = 0; i < order.Length; i++)
            {
                int count = clients.Count(c => c.Protocol == order[i]);
                status[4 + (i * 4)] = (byte)(count > 0 ? 0x01 : 0);
                status[5 + (i * 4)] = (byte)count;
            }

            return status;
        }

        public static byte[] BigEndian(uint value, int length)
        {
            var bytes = new byte[length];
            for (int i = 0; i < length; i++)
            {
                bytes[length - 1 - i] = (byte)(value >> (8 * i));
            }

            return bytes;
        }
    }

    /// <summary>
    /// One TCP or TLS connection of the dongle. On TLS every message the client sends after authentication starts with
    /// the 6-byte proxy header (client id, flags, length); the dongle puts its Marker before each block it writes.
    /// </summary>
    public class Link
    {
        /// <summary>
        /// Put before each block written on TLS. The client skips six bytes at the start of each read and parses
        /// messages after them; when two records arrive in one read it parses the second one's header as a message.
        /// These 16 bytes read both ways: skipped 6 + a 10-byte message of unknown command 0x0A, or one 16-byte
        /// message of unknown command 0x0A; the client drops unknown commands.
        /// </summary>
        private static readonly byte[] Marker = { 0, 0, 0, 16, 0, 0, 0, 0, 0, 10, 0, 0, 0, 0, 0, 0xFF };
        private readonly bool tls;
        private readonly BlockingCollection<byte[]> outgoing = new BlockingCollection<byte[]>();
        private Stream stream;

        public Link(bool tls)
        {
            this.tls = tls;
        }

        public ConcurrentDictionary<int, Rp1210Client> Clients { get; } = new ConcurrentDictionary<int, Rp1210Client>();

        public void Start(Stream linkStream)
        {
            stream = linkStream;
            new Thread(Write) { IsBackground = true }.Start();
        }

        public byte[] Read()
        {
            if (tls)
            {
                byte[] proxy = ReadExactly(stream, 6);
                return proxy == null ? null : ReadExactly(stream, (proxy[2] << 24) | (proxy[3] << 16) | (proxy[4] << 8) | proxy[5]);
            }

            byte[] length = ReadExactly(stream, 4);
            if (length == null)
            {
                return null;
            }

            byte[] rest = ReadExactly(stream, ((length[0] << 24) | (length[1] << 16) | (length[2] << 8) | length[3]) - 4);
            return rest == null ? null : length.Concat(rest).ToArray();
        }

        public void Send(int clientId, Command command, byte[] payload)
        {
            var message = new byte[10 + payload.Length];
            DongleServer.BigEndian((uint)message.Length, 4).CopyTo(message, 0);
            DongleServer.BigEndian((uint)clientId, 2).CopyTo(message, 4);
            DongleServer.BigEndian((uint)command, 4).CopyTo(message, 6);
            payload.CopyTo(message, 10);
            if (!outgoing.IsAddingCompleted)
            {
                outgoing.Add(message);
            }
        }

        public void Close()
        {
            outgoing.CompleteAdding();
        }

        /// <summary>Writes what is queued in one block, so that a TLS record holds one proxy header and the messages after it.</summary>
        private void Write()
        {
            try
            {
                foreach (byte[] first in outgoing.GetConsumingEnumerable())
                {
                    var block = new List<byte>(first);
                    while (block.Count < 2000 && outgoing.TryTake(out byte[] next))
                    {
                        block.AddRange(next);
                    }

                    if (tls)
                    {
                        block.InsertRange(0, Marker);
                    }

                    stream.Write(block.ToArray());
                    stream.Flush();
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is NotSupportedException)
            {
            }
        }

        public static byte[] ReadExactly(Stream stream, int count)
        {
            if (count < 0)
            {
                return null;
            }

            var buffer = new byte[count];
            try
            {
                stream.ReadExactly(buffer, 0, count);
            }
            catch (EndOfStreamException)
            {
                return null;
            }

            return buffer;
        }
    }
}
