/*
 * Contract for device data. Connection kind, ids, name, status, variant, addresses and package
 * version are settable, while serial number, short info and timestamp are read-only. Equals,
 * GetHashCode and ToString are declared explicitly.
 */
using System;
using System.Net;

namespace Torronix.Apis.VciService.Model
{
    public interface IVciDevice
    {
        ConnectionType ConnectionType { get; set; }
        int DeviceId { get; set; }
        string DeviceName { get; set; }
        DeviceStatus DeviceStatus { get; set; }
        int DeviceVariant { get; set; }
        IPAddress IP { get; set; }
        IPAddress IP6 { get; set; }
        string PackageVersion { get; set; }
        int SerialNumber { get; }
        string ShortInfo { get; }
        DateTime Timestamp { get; }

        bool Equals(object obj);
        int GetHashCode();
        string ToString();
    }
}
