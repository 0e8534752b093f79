/*
 * Returns the list of RP1210 connect parameters to use for a given protocol.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.GenericRp1210;

namespace Torronix.ApciPlus.GenericRp1210
{
    internal interface IRp1210Settings
    {
        List<Rp1210ConnectParameter> GetRp1210ConnectParameters(Torronix.ApciPlus.Communication.IProtocol protocol);
    }
}
