// Stands in for Plugin.Connectivity's IConnectivity: whether the device is online and a host can be reached.
using System.Threading.Tasks;

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }

        Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000);
    }
}
