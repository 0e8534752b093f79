using System;

namespace Torronix.ApciPlus.Communication
{
    /// <summary>
    /// Network-side information about a connection. It is disposable and belongs to its connection.
    /// </summary>
    public interface IConnectionInfo: IDisposable
    {
        /// <summary>
        /// Gets an indication if any node detected on the network.
        /// </summary>
        bool IsConnected { get; }           

        /// <summary>
        /// Gets information about whether or not the device connected through the network is wireless.
        /// </summary>        
        /// <returns>WirelessState</returns>        
        WirelessState IsWireless();

        /// <summary>
        /// Gets the human readable description of the network the diagnostics server is connected to.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets the carrier from where data is sent or received.
        /// </summary>
        ICarrier Carrier { get; }

        /// <summary>
        /// The connection this info belongs to.
        /// </summary>
        IConnection Connection { get; }

        /// <summary>
        /// Marks the network as disconnected without closing the connection.
        /// </summary>
        void SetDisconnected();
    }

 }
