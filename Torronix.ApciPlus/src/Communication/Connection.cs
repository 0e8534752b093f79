/*
 * An open channel to a vehicle network through an adapter, made by the adapter's Connect. It keeps
 * the adapter, the network-side info and the settings it was opened with, and numbers itself.
 * Close raises Closing, closes any child connections, lets the adapter disconnect it, disposes the
 * info and then raises Closed; a second Close does nothing. Suspend and Resume are passed on to an
 * info that can be suspended.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Checking;
using Torronix.ApciPlus.Logging;

namespace Torronix.ApciPlus.Communication
{
    /// <summary>
    /// A connection to a vehicle network through an adapter.
    /// </summary>
    public class Connection : IConnection
    {
        private static readonly DoubleLog log = new DoubleLog(typeof(Connection));

        /// <summary>
        /// Numbers run from 1 up to this prime and then start over at 1.
        /// </summary>
        private const int HighestNumber = 251;

        private static readonly object numberLock = new object();
        private static int lastNumber;

        private readonly object syncObject = new object();
        private readonly List<Connection> children = new List<Connection>();
        private bool isClosed;

        /// <summary>
        /// Initializes a new instance of the <see cref="Connection"/> class.
        /// </summary>
        /// <param name="adapter">The adapter the connection is opened on.</param>
        /// <param name="info">The network-side information of the connection.</param>
        /// <param name="settings">The settings the connection was opened with.</param>
        public Connection(IAdapter adapter, IConnectionInfo info, IConnectionSettings settings)
        {
            Check.NotNull.Require(log, adapter, "adapter");
            Check.NotNull.Require(log, info, "info");
            Check.NotNull.Require(log, settings, "settings");

            this.Adapter = adapter;
            this.Info = info;
            this.Settings = settings;
            this.OriginalBusSpeed = settings.AdapterSettings.BusSpeed;

            lock (numberLock)
            {
                lastNumber = (lastNumber % HighestNumber) + 1;
                this.Number = lastNumber;
            }

            // The info learns which connection it belongs to.
            if (info is IParentConnection parent)
            {
                parent.Connection = this;
            }
        }

        public event SettingsAppliedDelegate SettingsApplied;

        public event ConnectionClosedDelegate Closed;

        public event ConnectionClosedDelegate Closing;

        public int Number { get; private set; }

        public string Name
        {
            get
            {
                return string.Format("{0} {1} #{2}", this.Adapter.Name, this.Protocol, this.Number);
            }
        }

        public IAdapter Adapter { get; private set; }

        public IProtocol Protocol
        {
            get
            {
                return this.Settings.CommunicationSettings.AdapterProtocol;
            }
        }

        public IConnectionInfo Info { get; private set; }

        public IConnectionSettings Settings { get; private set; }

        public bool IsChildConnection { get; private set; }

        public uint OriginalBusSpeed { get; private set; }

        public IHardwareStatus GetHardwareStatus()
        {
            return this.Adapter.GetHardwareStatus(this);
        }

        public void Close()
        {
            List<Connection> childConnections;
            lock (this.syncObject)
            {
                if (this.isClosed)
                {
                    return;
                }

                this.isClosed = true;
                childConnections = new List<Connection>(this.children);
                this.children.Clear();
            }

            log.Both.State("Closing connection {0}.", this.Name);
            this.Closing?.Invoke(this);

            foreach (var child in childConnections)
            {
                child.Close();
            }

            try
            {
                this.Adapter.Disconnect(this);
            }
            finally
            {
                this.Info.Dispose();
                this.Closed?.Invoke(this);
            }
        }

        public void Dispose()
        {
            this.Close();
        }

        public void Suspend()
        {
            if (this.Info is ISuspendable suspendable)
            {
                suspendable.Suspend(this);
            }
        }

        public bool Resume()
        {
            if (this.Info is ISuspendable suspendable)
            {
                return suspendable.Resume();
            }

            return true;
        }

        public void ApplySettings()
        {
            this.Settings.ApplySettings(this);
            this.SettingsApplied?.Invoke(this);
        }

        public IConnectionInfo ConnectChild(IProtocol protocol)
        {
            return this.ConnectChild(protocol, this.Adapter.GetDefaultAdapterSettings(protocol));
        }

        public IConnectionInfo ConnectChild(IProtocol protocol, IAdapterSettings settings)
        {
            // The child is an ordinary connection on the same adapter, closed together with this
            // one.
            var child = (Connection)this.Adapter.Connect(protocol, settings);
            child.IsChildConnection = true;
            lock (this.syncObject)
            {
                this.children.Add(child);
            }

            return child.Info;
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
