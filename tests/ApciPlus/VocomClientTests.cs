/*
 * Runs the RP1210-over-TCP client against a scripted dongle on the loopback interface. A
 * background task accepts one connection, reads the client's frames with ReadFrame and writes
 * prepared reply frames. Meanwhile the test thread drives the client's calls, then checks both
 * what the caller got and the raw frames the client sent. Each test sets the static
 * Architecture.NetFactory before building the client, and both tests listen on the same fixed
 * port, so they must run one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Torronix.Vocom2Rp1210Client;
using Xunit;

namespace BeldaRen.Tests.ApciPlus
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, which keeps the two listeners on the
    /// shared port and the static factory from overlapping.
    /// </summary>
    [Collection(BeldaRen.Tests.Helpers.FakeDongle.Collection)]
    public class VocomClientTests
    {
        /// <summary>
        /// Reads one frame whose first four bytes are a big-endian total length that counts the
        /// header too: a header 00 00 00 0C yields a 12-byte array holding the header and the 8
        /// bytes read after it, so the length must be at least 4.
        /// </summary>
        private static byte[] ReadFrame(Stream stream)
        {
            var header = new byte[4];
            ReadExactly(stream, header, 4);
            int length = (header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3];
            var frame = new byte[length];
            Array.Copy(header, frame, 4);
            ReadExactly(stream, frame, length - 4, 4);
            return frame;
        }

        /// <summary>
        /// Fills count bytes from offset, looping because a stream read may return fewer bytes than
        /// asked; a read of zero means the peer closed, and it throws EndOfStreamException instead
        /// of looping forever.
        /// </summary>
        private static void ReadExactly(Stream stream, byte[] buffer, int count, int offset = 0)
        {
            while (count > 0)
            {
                int read = stream.Read(buffer, offset, count);
                if (read == 0) throw new EndOfStreamException();
                offset += read;
                count -= read;
            }
        }

        [Fact]
        public void Rp1210CommandsAreFramedAndRepliesReachTheWaitingCaller()
        {
            Architecture.NetFactory = new Torronix.Vocom2Rp1210Client.Droid.NetFactory();
            // The connection string gives only an address, so the client has to reach this port on
            // its own.
            var listener = new TcpListener(System.Net.IPAddress.Loopback, 27015);
            listener.Start();
            // Set inside the dongle task and checked only after dongle.Wait, so the asserts see
            // what it read.
            byte[] connectFrame = null, commandFrame = null;
            var dongle = Task.Run(() =>
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    connectFrame = ReadFrame(stream);
                    // Bytes 4 and 5 of a frame carry the client id, big-endian; each reply echoes
                    // it so the client can route it to the waiting caller.
                    int id = (connectFrame[4] << 8) | connectFrame[5];
                    var reply = new ClientConnectReturn(id, 0).GetMessageBytes();
                    stream.Write(reply, 0, reply.Length);
                    // Written before the command is read, so this message is already waiting when
                    // ReadMessage is called.
                    var pushed = new ReadMessageReturn(id, new byte[] { 0, 0, 0, 1, 0, 1, 0x18, 0xDA, 0xF2, 0x10 }).GetMessageBytes();
                    stream.Write(pushed, 0, pushed.Length);
                    commandFrame = ReadFrame(stream);
                    var answer = new SendCommandReturn(id, 0, new byte[] { 0x2A }).GetMessageBytes();
                    stream.Write(answer, 0, answer.Length);
                }
            });

            try
            {
                var rp1210 = new Rp1210OnTcpIp();
                short clientId = rp1210.ClientConnect(0, 0, "ISO15765:Baud=500,TCPIPAddress=127.0.0.1,UseSSL=False", 16384, 16384, 0);
                Assert.InRange(clientId, (short)0, (short)127);
                var buffer = new byte[64];
                // The blocking read returns the ten pushed bytes, copied unchanged into the
                // buffer.
                Assert.Equal(10, rp1210.ReadMessage(clientId, buffer, (short)buffer.Length, 1));
                var command = new byte[] { 0 };
                Assert.Equal(0, rp1210.SendCommand(19, clientId, command, 1));
                dongle.Wait(5000);

                // The last four bytes of the pushed message land at offsets 6 to 9 of the caller's
                // buffer.
                Assert.Equal(new byte[] { 0x18, 0xDA, 0xF2, 0x10 }, buffer.Skip(6).Take(4).ToArray());
                Assert.Equal((byte)Rp1210StreamCommand.ClientConnect, connectFrame[9]);
                Assert.Contains("ISO15765:Baud=500", Encoding.ASCII.GetString(connectFrame));
                // The client uses the address key to connect and leaves it out of the protocol
                // string it forwards.
                Assert.DoesNotContain("TCPIPAddress", Encoding.ASCII.GetString(connectFrame));
                Assert.Equal((byte)Rp1210StreamCommand.SendCommand, commandFrame[9]);
                // The command frame carries the id that ClientConnect returned.
                Assert.Equal(clientId, (commandFrame[4] << 8) | commandFrame[5]);
                // The reply's data byte is written back into the caller's command array, replacing
                // the 0 that was sent.
                Assert.Equal(0x2A, command[0]);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void WhenTheDongleClosesTheLinkAWaitingReadAndALaterCommandFail()
        {
            Architecture.NetFactory = new Torronix.Vocom2Rp1210Client.Droid.NetFactory();
            var listener = new TcpListener(System.Net.IPAddress.Loopback, 27015);
            listener.Start();
            var dongle = Task.Run(() =>
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    var connectFrame = ReadFrame(stream);
                    int id = (connectFrame[4] << 8) | connectFrame[5];
                    var reply = new ClientConnectReturn(id, 0).GetMessageBytes();
                    stream.Write(reply, 0, reply.Length);
                    // Gives the client time to block in ReadMessage, then goes away.
                    System.Threading.Thread.Sleep(1000);
                }
            });

            try
            {
                var rp1210 = new Rp1210OnTcpIp();
                short clientId = rp1210.ClientConnect(0, 0, "ISO15765:Baud=500,TCPIPAddress=127.0.0.1,UseSSL=False", 16384, 16384, 0);
                Assert.InRange(clientId, (short)0, (short)127);
                // Run on another task so that a read which never returns fails the assert below
                // instead of hanging the test.
                var read = Task.Run(() => rp1210.ReadMessage(clientId, new byte[64], 64, 1));

                Assert.True(read.Wait(5000), "A blocking read still waits after the dongle closed the link.");
                // A closed link ends the blocking read with a negative return.
                Assert.True(read.Result < 0);
                // Once the link is gone, a command returns a nonzero code.
                Assert.NotEqual(0, rp1210.SendCommand(19, clientId, new byte[] { 0 }, 1));
                rp1210.ClientDisconnect(clientId);
                dongle.Wait(5000);
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
