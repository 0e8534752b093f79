/*
 * Wraps the .NET UDP client, TCP client and socket behind the program's network interfaces, with a
 * factory that builds each wrapper or an Android log. Endpoints cross this boundary as an IP
 * string plus port: outgoing ones are parsed into IPEndPoint values, and received ones are
 * converted back. Every socket created here is IPv4.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;

namespace Torronix.Vocom2Rp1210Client.Droid
{
	using IPAddress = System.Net.IPAddress;

	public class NetFactory : INetFactory
	{
		public IUdpClient CreateUdpClient(int port) {
			return new UdpClientImpl (port);
		}

		public ITcpClient CreateTcpClient() {
			return new TcpClientImpl ();
		}

		public ITcpSocket CreateSocket() {
			return new TcpSocketImpl ();
		}

		public IDebugLog CreateLog (string tag) {
			return new AndroidDebugLog (tag);
		}
    }

	public class UdpClientImpl : IUdpClient
	{
		private UdpClient udp;

		public UdpClientImpl (int port) {
			// Binds to the given local port on IPv4; a port already in use makes this constructor
			// throw SocketException.
			udp = new UdpClient (port, AddressFamily.InterNetwork);
		}

		public byte[] Receive (ref Endpoint remoteEndpoint) {
			// Receive overwrites this placeholder with the sender's address, so its Any/0 value is
			// never reported.
			IPEndPoint ep = new IPEndPoint(IPAddress.Any, 0);
			var result = udp.Receive (ref ep);
			remoteEndpoint.Ip = ep.Address.ToString ();
			remoteEndpoint.Port = ep.Port;
			return result;
		}

		public int Send (byte[] dgram, int bytes, Endpoint endPoint) {
			// IPAddress.Parse accepts only an address literal and throws FormatException for
			// anything else, such as a host name.
			IPEndPoint ep = new IPEndPoint(IPAddress.Parse(endPoint.Ip), endPoint.Port);
			return udp.Send (dgram, bytes, ep);
		}

		public IAsyncResult BeginReceive (AsyncCallback callback, Object state) {
			return udp.BeginReceive (callback, state);
		}

		public byte[] EndReceive (IAsyncResult asyncResult, ref Endpoint endpoint) {
			IPEndPoint ep = new IPEndPoint(0, 0);
			var result = udp.EndReceive (asyncResult, ref ep);
			endpoint.Ip = ep.Address.ToString();
			endpoint.Port = ep.Port;
			return result;
		}
    }

	public class TcpClientImpl : ITcpClient
	{
		private TcpClient embeddedClient;

		public TcpClientImpl ()
		{
			embeddedClient = new TcpClient (AddressFamily.InterNetwork);
		}

		public void Connect (Endpoint ep)
		{
            IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(ep.Ip), ep.Port);
			embeddedClient.Connect(endPoint);
		}

		public Stream GetStream()
		{
			return embeddedClient.GetStream ();
		}

		public bool Connected
		{
			get
			{
				return embeddedClient.Connected;
			}
		}

		public void Close ()
		{
			// Shutdown throws on a socket that never connected or was reset; the socket and
			// client are closed regardless.
			try {
				embeddedClient.Client.Shutdown (SocketShutdown.Both);
			} catch (SocketException) {
			}
			embeddedClient.Client.Close ();
			embeddedClient.Close ();
		}

		public ITcpSocket Client
		{
			get
			{
				// Each read wraps the same underlying socket in a new wrapper, and that
				// constructor sets NoDelay, so reading this property turns off Nagle batching on
				// the client's socket.
				return new TcpSocketImpl(embeddedClient.Client);
			}
		}
    }

	public class TcpSocketImpl : ITcpSocket
	{
		private readonly Socket client;

		/// <summary>
		/// Creates an unconnected socket and leaves NoDelay at its default, unlike the wrapping
		/// constructor.
		/// </summary>
		public TcpSocketImpl()
		{
			client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
		}

        public TcpSocketImpl(Socket client) {
			this.client = client;
			this.client.NoDelay = true;
		}

        public void Connect (Endpoint endpoint) {
			client.Connect (new IPEndPoint (IPAddress.Parse (endpoint.Ip), endpoint.Port));
		}

        public Endpoint Endpoint
        {
			get {
				// RemoteEndPoint is null until the socket connects, so this getter only works on a
				// connected socket.
				var ep = client.RemoteEndPoint as IPEndPoint;
				return new Endpoint {Ip = ep.Address.ToString(), Port = ep.Port}; 
			}
		}

		public bool Connected {
			get {
				return client.Connected;
			}
		}

		public int send (byte[] data) {
			return client.Send (data);
		}

		public IAsyncResult BeginReceive (byte[] buffer, int offset, int size, AsyncCallback callback, object state) {
			return client.BeginReceive (buffer, offset, size, SocketFlags.None, callback, state);
		}

		/// <summary>
		/// Returns the byte count read into the buffer; zero means the peer closed the connection.
		/// </summary>
		public int EndReceive (IAsyncResult asyncResult) {
			return client.EndReceive (asyncResult);
		}

		public void ShutdownBoth()
		{
			client.Shutdown (SocketShutdown.Both);
		}

		public void Close () {
			client.Close ();
		}
    }
}
