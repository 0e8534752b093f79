/*
 * Lists ten RP1210 API functions, one enum value each, from ClientConnect to GetLastErrorMsg,
 * numbered 0 to 9 in declaration order.
 */
using Torronix.ApciPlus.Rp1210;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Utilities;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.GenericRp1210;
using Torronix.ApciPlus.Simulation;

namespace Torronix.ApciPlus.Rp1210
{
    public enum Rp1210Function
    {
        ClientConnect,
        ClientDisconnect,
        ReadVersion,
        ReadDetailedVersion,
        GetHardwareStatus,
        SendMessage,
        ReadMessage,
        SendCommand,
        GetErrorMsg,
        GetLastErrorMsg
    }
}
