/*
 * One connected RP1210 client: it keeps its ClientId and owning IRp1210, so its send, read, status
 * and command calls take no client argument, and text results come back as out strings.
 */
using System;
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.Rp1210
{
    public interface IRp1210Connection : ICarrier, IEquatable<ICarrier>
    {
        IRp1210 Rp1210 { get; }

        short ClientId { get; }

        short ClientDisconnect();

        short SendMessage(byte[] clientMessage, int messageSize, short blockOnSend);

        int ReadMessage(byte[] apiMessage, int bufferSize, short blockOnRead);

        short ReadDetailedVersion(out string apiVersionInfo, out string dllVersionInfo, out string fwVersionInfo);

        /// <summary>
        /// clientInfo is an out array, so the implementation allocates the buffer.
        /// </summary>
        short GetHardwareStatus(out byte[] clientInfo, short blockOnRequest);

        short SendCommand(short commandNumber, byte[] clientCommand, short messageSize);

        short GetLastErrorMsg(short errorCode, out int subErrorCode, out string description);
    }
}
