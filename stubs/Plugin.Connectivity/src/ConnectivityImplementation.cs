// Stands in for Plugin.Connectivity's platform implementation of IConnectivity.
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity
{
    public class ConnectivityImplementation : IConnectivity
    {
        const string ReachableHostVariable = "BELDAREN_REACHABLE_HOST";

        public bool IsConnected { get; set; } = true;

        /// <summary>
        /// True when the device is connected and a TCP connection to the endpoint named by
        /// BELDAREN_REACHABLE_HOST opens within msTimeout; false when the device is offline, the
        /// variable is unset or the connection fails. A value without a
        /// port takes the caller's port. The caller's host is not contacted, so no run reaches the
        /// addresses written in the app.
        /// </summary>
        public async Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000)
        {
            var endpoint = Environment.GetEnvironmentVariable(ReachableHostVariable);
            if (!IsConnected || string.IsNullOrWhiteSpace(endpoint))
            {
                return false;
            }

            var probeHost = endpoint.Trim();
            var probePort = port;
            var colon = probeHost.LastIndexOf(':');
            if (colon > 0 && int.TryParse(probeHost.Substring(colon + 1), out var parsedPort))
            {
                probeHost = probeHost.Substring(0, colon);
                probePort = parsedPort;
            }

            using (var client = new TcpClient())
            {
                try
                {
                    var connect = client.ConnectAsync(probeHost, probePort);
                    if (await Task.WhenAny(connect, Task.Delay(msTimeout)).ConfigureAwait(false) != connect)
                    {
                        return false;
                    }

                    await connect.ConfigureAwait(false);
                    return client.Connected;
                }
                catch (SocketException)
                {
                    return false;
                }
            }
        }
    }
}
