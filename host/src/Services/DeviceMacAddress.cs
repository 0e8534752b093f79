// Stands in for the Android head project's IDeviceMacAddress service.
using System.Linq;
using System.Net.NetworkInformation;
using BeldaRen.Interfaces;

namespace BeldaRen.Host.Services
{
    /// <summary>
    /// The hardware address of this machine's first working network interface that has one
    /// (loopback excluded), written as "AA:BB:CC:DD:EE:FF"; empty when there is none.
    /// </summary>
    public class DeviceMacAddress : IDeviceMacAddress
    {
        public string GetMacAddress()
        {
            var address = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .OrderBy(n => n.OperationalStatus == OperationalStatus.Up ? 0 : 1)
                .Select(n => n.GetPhysicalAddress().GetAddressBytes())
                .FirstOrDefault(bytes => bytes.Length == 6 && bytes.Any(b => b != 0));
            return address == null ? string.Empty : string.Join(":", address.Select(b => b.ToString("X2")));
        }
    }
}
