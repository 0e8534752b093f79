/*
 * One ISO 15765 bus found by a scan: its protocol, bus speed, CAN id results and a settable
 * channel.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Tools;

namespace Torronix.ApciPlus.Architecture.Commands
{
    public interface IIso15765Result
    {
        IProtocol Protocol { get; }
        List<ICanIdResult> CanIdResults { get; }
        UInt32 Speed { get; }
        int Channel { get; set; }
    }
}
