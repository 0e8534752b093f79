using System.Linq;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Rp1210
{
    /// <summary>
    /// Abstraction of the J1708 Rp1210 API.
    /// Hides all calls acting on "client" from each other,
    /// i.e. methods are used to acquire an Rp1210 object that hides the client params
    ///      
    /// This interface represents the lowest layer in Module Software Programming
    /// and is not intended to be used for any other purpose.
    /// </summary>
    public interface IRp1210
    {
        /// <summary>
        /// Returns a connection object that holds the client id, so callers never pass it
        /// themselves.
        /// </summary>
        IRp1210Connection ClientConnect(short deviceId, string protocol, int txBufferSize, int rcvBufferSize, short isAppPacketizingIncomingMsgs);

        /// <summary>
        /// Reads the versions info (except full version info by ReadDetailedVersion) for API and Dll
        /// </summary>
        void ReadVersion(out string dllMajorVersion, out string dllMinorVersion, out string apiMajorVersion, out string apiMinorVersion);

        /// <summary>
        /// Converts an error code into a human readable description
        /// </summary>
        short GetErrorMsg(short errorCode, out string description);
    }
}
