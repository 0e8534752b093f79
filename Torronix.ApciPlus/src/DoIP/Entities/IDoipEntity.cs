/*
 * Read-only description of a DoIP entity: VIN, Eid and Gid, logical address, IP address, status
 * and power mode. Synchronized and PowerMode are nullable.
 */
using System.Net;
using Torronix.ApciPlus.DoIP.Iso13400.Messages;
using Torronix.ApciPlus.Tea2Plus.Entities;

namespace Torronix.ApciPlus.DoIP.Entities
{
  internal interface IDoipEntity
  {
    string Vin { get; }
    Eid Eid { get; }
    Gid Gid { get; }
    ushort LogicalAddress { get; }
    byte FurtherActionRequired { get; }
    byte? Synchronized { get; }
    IPAddress Ip { get; }
    EntityStatus Status { get;  }
    DiagnosticPowerMode? PowerMode { get; }
  }
}
