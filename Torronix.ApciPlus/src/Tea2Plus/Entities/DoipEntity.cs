/*
 * A DoIP entity (an ECU or gateway on the vehicle's IP network) as it announced itself: VIN, EID,
 * GID, logical address and IP address; its entity status and power mode once they were asked for.
 */
using System.Net;
using Torronix.ApciPlus.DoIP.Entities;
using Torronix.ApciPlus.DoIP.Iso13400.Messages;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
    internal class DoipEntity : IDoipEntity
    {
        public DoipEntity(VehicleIdentificationResponse response, IPAddress ip)
        {
            Vin = response.Vin;
            Eid = response.Eid;
            Gid = response.Gid;
            LogicalAddress = response.LogicalAddress;
            FurtherActionRequired = response.FurtherActionRequired;
            Synchronized = response.SyncStatus;
            Ip = ip;
        }

        public string Vin { get; }

        public Eid Eid { get; }

        public Gid Gid { get; }

        public ushort LogicalAddress { get; }

        public byte FurtherActionRequired { get; }

        public byte? Synchronized { get; }

        public IPAddress Ip { get; }

        public EntityStatus Status { get; internal set; }

        public DiagnosticPowerMode? PowerMode { get; internal set; }

        public override string ToString()
        {
            return string.Format("DoIP entity {0:X4} at {1} (VIN {2})", LogicalAddress, Ip, Vin);
        }
    }
}
