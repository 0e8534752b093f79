/*
 * Declares a disposable wrapper over RP1210 API entry points: version flags, an optional
 * hardware-status length override, and one method per RP1210 call, each returning a short status.
 * A caller connects first to obtain a client ID, then passes that ID to the send, read, command,
 * status and error calls.
 */
using System;
using System.Text;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Rp1210;
using Newtonsoft.Json.Linq;

namespace Torronix.ApciPlus.GenericRp1210
{
	public interface IRp1210DynamicLoader : IDisposable
	{
		bool IsRp1210A { get; }
		string Rp1210Version { get; }
		bool IsRP1210C { get; }
		/// <summary>
		/// Nullable, so an implementation can report that it has no override value at all.
		/// </summary>
		int? GetHardwareStatusLengthOverride();
		// ClientConnect configures the specified MessageChannelData for future communications
		short ClientConnect(int client, short deviceID, string protocol, int txBufferSize, int rcvBufferSize, short isAppPacketizingIncomingMsgs);
		short ClientDisconnect(short clientID);
		short SendMessage(short clientID, byte[] clientMessage, short messageSize, short notifyStatusOnTx, short blockOnSend);
		short ReadMessage(short clientId, byte[] apiMessage, short bufferSize, short blockOnRead);
		short SendCommand(short commandNumber, short clientId, byte[] clientCommand, short messageSize);
		/// <summary>
		/// The four version strings are written into the caller's StringBuilder arguments rather
		/// than returned.
		/// </summary>
		void ReadVersion(System.Text.StringBuilder dllMajorVersion, System.Text.StringBuilder dllMinorVersion, System.Text.StringBuilder apiMajorVersion, System.Text.StringBuilder apiMinorVersion);
		/// <summary>
		/// Detailed version text is also written into caller-supplied StringBuilders, while the
		/// short return carries the status.
		/// </summary>
		short ReadDetailedVersion(short clientID, System.Text.StringBuilder apiVersionInfo, System.Text.StringBuilder dllVersionInfo, System.Text.StringBuilder fwVersionInfo);
		short GetErrorMsg(short errorCode, System.Text.StringBuilder description);
		short GetLastErrorMsg(short errorCode, out int subErrorCode, System.Text.StringBuilder description, short clientId);
		short GetHardwareStatus(short clientID, byte[] clientInfo, short infoSize, short blockOnRequest);
		short Ioctl(short clientId, int ioctlId, byte[] input, byte[] output);

    }
}
