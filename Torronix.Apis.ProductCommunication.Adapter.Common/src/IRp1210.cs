/*
 * Vendor-independent view of an RP1210 adapter API: client connect and disconnect, sending and
 * reading messages, commands and ioctl, hardware status, error text and version queries. Most
 * calls return a short status code, text comes back through StringBuilder buffers the caller
 * supplies, and a client id from connecting is passed to later calls.
 */
using System.Text;

namespace Torronix.Apis.ProductCommunication.Adapter.Common
{
    /// <summary>
    /// This is vendor independent interface for https://www.trmc.osu.edu/RP1210 SAE J1939 standard
    /// </summary>
    public interface IRp1210
    {
        bool IsRp1210A { get; }

        bool IsRP1210C { get; }

        string Rp1210Version { get; }

        short ClientConnect(int client, short deviceID, string protocol, int txBufferSize, int rcvBufferSize,
            short isAppPacketizingIncomingMsgs);

        short ClientDisconnect(short clientID);

        /// <summary>
        /// The description is written into the caller's StringBuilder, so it must have room for the
        /// message text.
        /// </summary>
        short GetErrorMsg(short errorCode, StringBuilder description);

        short GetHardwareStatus(short clientId, byte[] clientInfo, short infoSize, short blockOnRequest);

        short GetLastErrorMsg(short errorCode, out int subErrorCode, StringBuilder description, short clientId);

        short Ioctl(short clientId, int ioctlId, byte[] input, byte[] output);

        short ReadDetailedVersion(short clientId, StringBuilder apiVersionInfo, StringBuilder dllVersionInfo,
            StringBuilder fwVersionInfo);

        short ReadMessage(short clientId, byte[] apiMessage, short bufferSize, short blockOnRead);

        void ReadVersion(StringBuilder dllMajorVersion, StringBuilder dllMinorVersion, StringBuilder apiMajorVersion,
            StringBuilder apiMinorVersion);

        short SendCommand(short commandNumber, short clientId, byte[] clientCommand, short messageSize);

        short SendMessage(short clientID, byte[] clientMessage, short messageSize, short notifyStatusOnTx,
            short blockOnSend);

        short StreamConnect(string ipAddress);

        void StreamDisconnect();
    }
}
