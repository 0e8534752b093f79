/*
 * A J1939 bus found by a scan: protocol, speed and a settable channel, with no CAN id results.
 */
using System;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Tools;

namespace Torronix.ApciPlus.Architecture.Commands
{
    public interface IJ1939Result
    {
        IProtocol Protocol { get; }
        UInt32 Speed { get; }
        int Channel { get; set; }
    }
}
