/*
 * IP adapter that adds DoIP configuration, activation line and IP address control to IAdapter.
 * Every getter and setter comes in two overloads, one without arguments beyond the value and one
 * scoped to a specific connection.
 */
using System.Net;

namespace Torronix.ApciPlus.Communication
{
    public interface IIpAdapter : IAdapter
    {
        /// <summary>
        /// Formats the adapter for the given IP version.
        /// </summary>
        string ToString(IpVersion ipVersion);
        
        DoipConfiguration GetDoipConfiguration();
        DoipConfiguration GetDoipConfiguration(IConnection connection);
        void SetDoipConfiguration(DoipConfiguration configuration);
        void SetDoipConfiguration(IConnection connection, DoipConfiguration configuration);

        ActivationLineState GetActivationLine();
        ActivationLineState GetActivationLine(IConnection connection);
        void SetActivationLine(ActivationLineState state);
        void SetActivationLine(IConnection connection, ActivationLineState state);

        IPAddress GetIpAddress();
        IPAddress GetIpAddress(IConnection connection);
        void SetIpAddress(IPAddress ipAddress);
        void SetIpAddress(IConnection connection, IPAddress ipAddress);
    }
}
