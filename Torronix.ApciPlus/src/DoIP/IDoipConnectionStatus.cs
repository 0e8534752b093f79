/*
 * Reports, per DoIP connection, whether TCP is connected, which remote IP address it uses and its
 * routing activation status as a response code.
 */
namespace Torronix.ApciPlus.DoIP
{
    using System.Net;
    using Torronix.ApciPlus.DoIP.Iso13400.Messages;

    internal interface IDoipConnectionStatus
    {
        /// <summary>
        /// Is Tcp connected.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Current remote Ip address.
        /// </summary>
        IPAddress RemoteIpAddress { get; }

        /// <summary>
        /// Current registration status of the connection.
        /// </summary>
        RoutingActivationResponseCode RoutingActivationStatus { get; }
    }
}
