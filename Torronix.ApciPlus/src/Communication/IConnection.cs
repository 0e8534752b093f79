using System;

namespace Torronix.ApciPlus.Communication
{
	/// <summary>
	/// An open channel to a vehicle network through an adapter. Dispose it or Close it when
	/// finished. Closing and Closed are raised around the close.
	/// </summary>
	public interface IConnection : IDisposable
    {
        /// <summary>
        /// Hardware status of this connection's adapter.
        /// </summary>
        IHardwareStatus GetHardwareStatus();

		void Close();                
        /// <summary>
        /// Raised after ApplySettings has applied the settings.
        /// </summary>
        event SettingsAppliedDelegate SettingsApplied;
        
		/// <summary>
		/// Gets the connection number.
		/// </summary>
		/// <value>
		/// From 1 and up to the closest lower prime number
		/// </value>
		int Number { get; }
        
        /// <summary>
        /// Name of the connection. Number is the value to use where a number is needed.
        /// </summary>
        string Name { get; }
        
        /// <summary>
		/// Gets the adapter this connection is using.
		/// </summary>
		IAdapter Adapter { get; }

		/// <summary>
		/// Gets the protocol.
		/// </summary>
		IProtocol Protocol { get; }

		/// <summary>
		/// Gets the connection info channel.
		/// </summary>
		IConnectionInfo Info { get; }

		/// <summary>
		/// Gets the connection settings.
		/// </summary>
		IConnectionSettings Settings { get; }

		/// <summary>
		/// Gets a value indicating whether [is child connection].
		/// </summary>
		/// <value>
		///   <c>true</c> if [is child connection]; otherwise, <c>false</c>.
		/// </value>
		bool IsChildConnection { get; }

        /// <summary>
        /// Bus speed the connection started with, kept so that it can be compared with the current
        /// settings.
        /// </summary>
        uint OriginalBusSpeed { get; }        

		/// <summary>
		/// Suspends all connections.
		/// </summary>
		void Suspend();

		/// <summary>
		/// Resumes all connections.
		/// </summary>
		/// <returns>True if the session was resumed successfully</returns>
		bool Resume();        

		/// <summary>
		/// Applies the settings.
		/// </summary>
		void ApplySettings();

		/// <summary>
		/// Connects to a child protocol on the adapter.
		/// </summary>
		/// <param name="protocol">The protocol.</param>
		/// <returns>An instance of connection for the child protocol</returns>        
		IConnectionInfo ConnectChild(IProtocol protocol);

		/// <summary>
		/// Connects to a child protocol on the adapter.
		/// </summary>
		/// <param name="protocol">The protocol.</param>
		/// <param name="settings">Adapter settings.</param>
		/// <returns>An instance of connection for the child protocol</returns>
		IConnectionInfo ConnectChild(IProtocol protocol, IAdapterSettings settings);
		
		/// <summary>
		/// Added to get notification when Connection is disconnected
		/// </summary>		
		event ConnectionClosedDelegate Closed;

		/// Added to get notification when Connection is going to be closed
		event ConnectionClosedDelegate Closing;
	}
}
