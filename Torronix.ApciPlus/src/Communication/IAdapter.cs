using System;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;

namespace Torronix.ApciPlus.Communication
{
    /// <summary>
    /// A communication adapter. Connections are opened with one of its Protocols, either with
    /// default settings or with explicit adapter, communication or connection settings. Every
    /// connection should be closed again through Disconnect. Ping reports Available, Unavailable or
    /// Busy, and on Unavailable it returns the exception that occurred through the out parameter.
    /// The default settings getters take a protocol from Protocols and return new settings objects
    /// that can be adjusted before Connect. Equality compares adapters, so adapters can be used as
    /// keys.
    /// </summary>
    public interface IAdapter : IEquatable<IAdapter>
    {
        /// <summary>
        /// Get the unique name of the adapter
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Description of the adapter.
        /// Normally, in this property, we store the information written to the engineering board during manufacturing
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets a list of the supported protocols
        /// </summary>
        IProtocol[] Protocols { get; }

        /// <summary>
        /// Opens a communication channel with the adapter using the specific protocol.
        /// </summary>
        /// <param name="protocol">One of the supported protocol</param>
        /// <returns>The connection</returns>
        IConnection Connect(IProtocol protocol);

        /// <summary>
        /// Opens a communication channel with the adapter using the specific protocol.
        /// </summary>
        /// <param name="protocol">One of the supported protocol</param>
        /// <param name="settings">Settings for the channel</param>
        /// <returns>The connection</returns>
        IConnection Connect(IProtocol protocol, IAdapterSettings settings);

        /// <summary>
        /// Opens a communication channel with the adapter using the specific communication settings.
        /// </summary>
        /// <param name="commSettings">CommonSettings with specific communication settings</param>
        /// <returns>The connection</returns>
        IConnection Connect(ICommunicationSettings commSettings);

        /// <summary>
        /// Opens a communication channel with the adapter using the specific settings.
        /// </summary>
        /// <param name="settings">Supported setting for instance <see cref="Lin88890024Settings" /> or <see cref="Lin88890024PassThruSettings"/></param>
        /// <returns>The connection</returns>
        IConnection Connect(IConnectionSettings settings);

        /// <summary>
        /// Closes a channel to a vehicle network through the specified adapter.
        /// </summary>
        /// <param name="connection">The connection to close</param>
        void Disconnect(IConnection connection);

        /// <summary>
        /// Gets a settings object with default values
        /// </summary>
        /// <param name="protocol">Protocol one of the protocol provided in the <see cref="IAdapter.Protocols" /></param>
        /// <returns></returns>
        IAdapterSettings GetDefaultAdapterSettings(IProtocol protocol);

        /// <summary>
        /// Gets a settings object with default values
        /// </summary>
        /// <param name="protocol">Protocol one of the protocol provided in <see cref="IAdapter.Protocols" /></param>
        /// <returns>The Communication settings</returns>
        ICommunicationSettings GetDefaultCommunicationSettings(IProtocol protocol);

        /// <summary>
        /// Ping the adapter hardware and get the status
        /// </summary>
        /// <param name="exception">If Unavailable, this parameter contains the exception that occurred during ping attempt.</param>
        /// <returns>The result of the ping</returns>
        Availability Ping(out Exception exception);

        /// <summary>
        /// Gets the hardware status 
        /// </summary>
        /// <param name="connection">The connection</param>
        /// <returns>The current Hardware Status</returns>
        IHardwareStatus GetHardwareStatus(IConnection connection);
    }
}
