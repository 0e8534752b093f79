/*
 * Exposes the RP1210 interface over TCP/IP by forwarding each call to one Rp1210OnTcpIp instance
 * created at construction. Only StreamConnect adds work: it builds an authentication service
 * backed by Vocom2AuthServiceAdapter, using the log and gateway given to the constructor, and
 * hands it to the inner stream connect. All other members pass their arguments and return codes
 * through unchanged. Dispose disposes the inner instance, so this wrapper owns it.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.Common
{
    using System.Text;
    using ApciPlus.AuthService;
    using ApciPlus.GenericRp1210;
    using Logging;
    using ServicesGateway;
    using VocomAuthentication;
    using Vocom2Rp1210Client;

    public sealed class Rp1210 : IRp1210
    {
        private readonly Rp1210OnTcpIp rp1210OnTcpIp;
        private readonly ILog log;
        private readonly IPingAccessGateway pingAccess;

        public Rp1210(ILog log, IPingAccessGateway pingAccess)
        {
            this.log = log;
            this.pingAccess = pingAccess;
            // The cast throws InvalidCastException if the factory's result is not an
            // Rp1210OnTcpIp.
            rp1210OnTcpIp = (Rp1210OnTcpIp)Rp1210Factory.GetRp1210onTcpIp();
        }

        public short StreamConnect(string ipAddress)
        {
            // A new authentication service and adapter are built on every call. The adapter is
            // what sends authentication requests through the gateway, as Vocom2AuthServiceAdapter
            // shows.
            var authService = new AuthService(new Vocom2AuthServiceAdapter(log, pingAccess));
            // The returned short is the inner status code and is not translated here.
            return rp1210OnTcpIp.StreamConnect(authService, new IPAddress(ipAddress));
        }

        public bool IsRp1210A => rp1210OnTcpIp.IsRp1210A;

        public string Rp1210Version => rp1210OnTcpIp.Rp1210Version;

        public bool IsRP1210C => rp1210OnTcpIp.IsRP1210C;

        public short ClientConnect(int client, short deviceID, string protocol, int txBufferSize, int rcvBufferSize, short isAppPacketizingIncomingMsgs)
        {
            return rp1210OnTcpIp.ClientConnect(client, deviceID, protocol, txBufferSize, rcvBufferSize, isAppPacketizingIncomingMsgs);
        }

        public short ClientDisconnect(short clientID)
        {
            return rp1210OnTcpIp.ClientDisconnect(clientID);
        }

        public void Dispose()
        {
            rp1210OnTcpIp.Dispose();
        }

        /// <summary>
        /// The caller's StringBuilder is passed as the same object, so any text the inner call
        /// writes into it reaches the caller.
        /// </summary>
        public short GetErrorMsg(short errorCode, StringBuilder description)
        {
            return rp1210OnTcpIp.GetErrorMsg(errorCode, description);
        }

        public short GetHardwareStatus(short clientId, byte[] clientInfo, short infoSize, short blockOnRequest)
        {
            return rp1210OnTcpIp.GetHardwareStatus(clientId, clientInfo, infoSize, blockOnRequest);
        }

        /// <summary>
        /// The nullable result is returned as is, and null is not replaced by a default.
        /// </summary>
        public int? GetHardwareStatusLengthOverride()
        {
            return rp1210OnTcpIp.GetHardwareStatusLengthOverride();
        }

        /// <summary>
        /// subErrorCode is assigned through the inner call's out parameter and reaches the caller
        /// unchanged.
        /// </summary>
        public short GetLastErrorMsg(short errorCode, out int subErrorCode, StringBuilder description, short clientId)
        {
            return rp1210OnTcpIp.GetLastErrorMsg(errorCode, out subErrorCode, description, clientId);
        }

        public short Ioctl(short clientId, int ioctlId, byte[] input, byte[] output)
        {
            return rp1210OnTcpIp.Ioctl(clientId, ioctlId, input, output);
        }

        public short ReadDetailedVersion(short clientId, StringBuilder apiVersionInfo,
            StringBuilder dllVersionInfo, StringBuilder fwVersionInfo)
        {
            return rp1210OnTcpIp.ReadDetailedVersion(clientId, apiVersionInfo, dllVersionInfo, fwVersionInfo);
        }

        /// <summary>
        /// The caller's array is passed as the same object, so bytes the inner call writes land in
        /// apiMessage. bufferSize is forwarded as given.
        /// </summary>
        public short ReadMessage(short clientId, byte[] apiMessage, short bufferSize, short blockOnRead)
        {
            return rp1210OnTcpIp.ReadMessage(clientId, apiMessage, bufferSize, blockOnRead);
        }

        public void ReadVersion(StringBuilder dllMajorVersion,
            StringBuilder dllMinorVersion, StringBuilder apiMajorVersion, StringBuilder apiMinorVersion)
        {
            rp1210OnTcpIp.ReadVersion(dllMajorVersion, dllMinorVersion, apiMajorVersion, apiMinorVersion);
        }

        public short SendCommand(short commandNumber, short clientId, byte[] clientCommand, short messageSize)
        {
            return rp1210OnTcpIp.SendCommand(commandNumber, clientId, clientCommand, messageSize);
        }

        public short SendMessage(short clientID, byte[] clientMessage, short messageSize, short notifyStatusOnTx, short blockOnSend)
        {
            return rp1210OnTcpIp.SendMessage(clientID, clientMessage, messageSize, notifyStatusOnTx, blockOnSend);
        }

        public void StreamDisconnect()
        {
            rp1210OnTcpIp.StreamDisconnect();
        }
    }
}
