/*
 * Keeps the communication stacks of the open connections. For a connection on the ISO 15765 or
 * ISO 11898 protocol of an RP1210 adapter it builds, on first demand, the data link layer on the
 * connection's RP1210 client, the ISO 15765-2 network layer on top of it and the ISO 14229 and
 * ISO 15031 application layers on top of that; once a stack is built, the connection's settings
 * are applied to it. The Get methods build what is missing, the CheckFor methods only return what
 * exists. The public Get and CheckFor methods are restricted API entry points; the library itself
 * uses the Internal ones. When a connection is closing, its stack is disposed and forgotten.
 * Stacks added as mocks are delivered like built ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.ApciWrapper;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer;
using Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.DoIP.Iso13400;
using Torronix.ApciPlus.Handlers.Iso11898.DatalinkLayer.Rp1210;
using Torronix.ApciPlus.Handlers.Iso15031.ApplicationLayer.LocalHandler;
using Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler;
using Torronix.ApciPlus.Handlers.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Tools;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.CommunicationBroking
{
    /// <summary>
    /// Each connection gets at most one entry in stacks. Layers are built lazily under syncObject,
    /// and an entry is removed, and its layers disposed, when the connection raises Closing or the
    /// broker is disposed.
    /// </summary>
    internal class InternalCommunicationBroker : ICommunicationBroker, IInternalCommunicatioBroker
    {
        private static readonly DoubleLog log = new DoubleLog(typeof(InternalCommunicationBroker));

        /// <summary>
        /// The lock object is taken from CommunicationBroker.syncObject, so this broker and any
        /// code locking on that object exclude each other. Nested Get calls re-enter it, since C#
        /// lock is reentrant for the same thread.
        /// </summary>
        private readonly object syncObject = CommunicationBroker.syncObject;
        /// <summary>
        /// GetStack adds entries here, and ConnectionClosing is the only place that removes them.
        /// </summary>
        private readonly Dictionary<IConnection, Stack> stacks = new Dictionary<IConnection, Stack>();
        /// <summary>
        /// Holds the monitors of every built network layer and of candidates passed to
        /// InitMonitoring. Closing a connection removes only its network layer's monitor.
        /// </summary>
        private readonly List<ITimeMonitor> monitors = new List<ITimeMonitor>();
        /// <summary>
        /// Connections on which UseRp1210Communication has already run, so it runs once per
        /// connection until Closing removes the connection again.
        /// </summary>
        private readonly HashSet<IConnection> apciConnections = new HashSet<IConnection>();

        /// <summary>
        /// The layers built for one connection.
        /// </summary>
        private class Stack
        {
            /// <summary>
            /// Each field stays null until its Get method builds it, a mock sets it, or
            /// FreeIsoCanInternal clears it.
            /// </summary>
            public ILogicalLinkControlServices IsoCan;
            public ILogicalLinkControlServices IsoCanChild;
            public ICommunicationServices Iso157652;
            public IDiagnosticServices Iso14229;
            public IEmissionsRelatedDiagnosticServices Iso15031;
        }

        /// <summary>
        /// When set, GetApciCommunication uses this service instead of ApciService.Service.
        /// </summary>
        public IApciService UsedApciService { get; set; }

        public bool UseApciPorted { get; set; }

        #region Monitors

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while monitors are
        /// added or removed.
        /// </summary>
        public IList<ITimeMonitor> GetAllMonitors()
        {
            lock (this.syncObject)
            {
                return this.monitors.ToList();
            }
        }

        /// <summary>
        /// Does not lock; the callers here hold syncObject when they pass a shared list. OfType
        /// drops null entries and objects that are not IMonitorable. A monitor that is null or
        /// already in the list is not added, so the list holds no duplicates.
        /// </summary>
        public void AddMonitors<Handler>(IList<ITimeMonitor> monitors, ICollection<Handler> handlers)
        {
            foreach (var monitorable in handlers.OfType<IMonitorable>())
            {
                if (monitorable.Monitor != null && !monitors.Contains(monitorable.Monitor))
                {
                    monitors.Add(monitorable.Monitor);
                }
            }
        }

        /// <summary>
        /// Builds a fresh list on each call. A connection without a stack gives an empty list, and
        /// layers that are not built are null and are skipped.
        /// </summary>
        public IList<ITimeMonitor> GetMonitors(IConnection connection)
        {
            var connectionMonitors = new List<ITimeMonitor>();
            lock (this.syncObject)
            {
                Stack stack;
                if (this.stacks.TryGetValue(connection, out stack))
                {
                    this.AddMonitors(connectionMonitors, new object[] { stack.IsoCan, stack.IsoCanChild, stack.Iso157652, stack.Iso14229, stack.Iso15031 });
                }
            }

            return connectionMonitors;
        }

        /// <summary>
        /// A monitorable candidate has its monitor listed among all monitors.
        /// </summary>
        public void InitMonitoring(object candidate)
        {
            lock (this.syncObject)
            {
                // A candidate that is not IMonitorable, or has no monitor, leaves the list
                // unchanged.
                this.AddMonitors(this.monitors, new[] { candidate });
            }
        }

        #endregion

        #region Restricted entry points

        /// <summary>
        /// Each public entry point calls ApiAuthorizer.Authorize with its own MethodAuthorization
        /// value and then delegates to the matching Internal method.
        /// </summary>
        public IDiagnosticServices GetIso14229(IConnection connection)
        {
            ApiAuthorizer.Authorize(MethodAuthorization.GetIso14229);
            return this.GetIso14229Internal(connection);
        }

        public IEmissionsRelatedDiagnosticServices GetIso15031(IConnection connection)
        {
            ApiAuthorizer.Authorize(MethodAuthorization.GetIso15031);
            return this.GetIso15031Internal(connection);
        }

        public ICommunicationServices GetIso157652(IConnection connection)
        {
            ApiAuthorizer.Authorize(MethodAuthorization.GetIso157652);
            return this.GetIso157652Internal(connection);
        }

        public ILogicalLinkControlServices GetIsoCan(IConnection connection)
        {
            ApiAuthorizer.Authorize(MethodAuthorization.GetIsoCan);
            return this.GetIsoCanInternal(connection);
        }

        public ILogicalLinkControlServices GetIsoCanChild(IConnection connection)
        {
            ApiAuthorizer.Authorize(MethodAuthorization.GetIsoCanChild);
            return this.GetIsoCanChildInternal(connection);
        }

        public IDiagnosticServices CheckForIso14229(IConnection connection)
        {
            ApiAuthorizer.Authorize(MethodAuthorization.CheckForIso14229);
            return this.CheckForIso14229Internal(connection);
        }

        public IEmissionsRelatedDiagnosticServices CheckForIso15031(IConnection connection)
        {
            ApiAuthorizer.Authorize(MethodAuthorization.CheckForIso15031);
            return this.CheckForIso15031Internal(connection);
        }

        public ICommunicationServices CheckForIso157652(IConnection connection)
        {
            ApiAuthorizer.Authorize(MethodAuthorization.CheckForIso157652);
            return this.CheckForIso157652Internal(connection);
        }

        public ILogicalLinkControlServices CheckForIsoCan(IConnection connection)
        {
            ApiAuthorizer.Authorize(MethodAuthorization.CheckForIsoCan);
            return this.CheckForIsoCanInternal(connection);
        }

        public ILogicalLinkControlServices CheckForIsoCanChild(IConnection connection)
        {
            ApiAuthorizer.Authorize(MethodAuthorization.CheckForIsoCanChild);
            return this.CheckForIsoCanChildInternal(connection);
        }

        #endregion

        #region Building the stacks

        public IDiagnosticServices GetIso14229Internal(IConnection connection)
        {
            lock (this.syncObject)
            {
                Stack stack = this.GetStack(connection);
                // A layer already present, including one set by AddMock, is returned without
                // rebuilding.
                if (stack.Iso14229 == null)
                {
                    // Building the network layer first also builds the data link layer, so
                    // stack.IsoCan is set when it is passed on in the next line.
                    ICommunicationServices networkLayer = this.GetIso157652Internal(connection);
                    stack.Iso14229 = new DiagnosticServices(networkLayer, stack.IsoCan);
                    // Settings are applied again after the new layer exists, so it receives them
                    // too.
                    connection.ApplySettings();
                }

                return stack.Iso14229;
            }
        }

        public IEmissionsRelatedDiagnosticServices GetIso15031Internal(IConnection connection)
        {
            lock (this.syncObject)
            {
                Stack stack = this.GetStack(connection);
                if (stack.Iso15031 == null)
                {
                    // The ISO 14229 layer goes first, so the shared coordinator knows it.
                    this.GetIso14229Internal(connection);
                    // After the call above, the stack's network layer exists unless a mock
                    // replaced the ISO 14229 layer; the new layer is built on that network layer.
                    stack.Iso15031 = new EmissionsRelatedDiagnosticServices(stack.Iso157652);
                }

                return stack.Iso15031;
            }
        }

        public ICommunicationServices GetIso157652Internal(IConnection connection)
        {
            lock (this.syncObject)
            {
                Stack stack = this.GetStack(connection);
                if (stack.Iso157652 == null)
                {
                    // A connection whose communication settings are not ISO 15765 settings gets an
                    // ArgumentException. The empty stack GetStack created for it stays registered
                    // until the connection closes.
                    var settings = connection.Settings.CommunicationSettings as IIso15765Settings;
                    if (settings == null)
                    {
                        throw log.Both.Error(new ArgumentException(string.Format("Connection {0} has no ISO 15765 settings.", connection), "connection"));
                    }

                    // GetIsoCanInternal is the only place that stores IsoCan, and it always stores
                    // a DatalinkLayerHandler, so this cast holds.
                    var datalinkLayer = (DatalinkLayerHandler)this.GetIsoCanInternal(connection);
                    var networkLayer = new NetworkLayerHandler(datalinkLayer, settings);
                    stack.Iso157652 = networkLayer;
                    // The network layer's monitor joins the shared list here, and
                    // ConnectionClosing removes it again.
                    this.AddMonitors(this.monitors, new object[] { networkLayer });
                    connection.ApplySettings();
                }

                return stack.Iso157652;
            }
        }

        public ILogicalLinkControlServices GetIsoCanInternal(IConnection connection)
        {
            lock (this.syncObject)
            {
                Stack stack = this.GetStack(connection);
                if (stack.IsoCan == null)
                {
                    // The main data link uses the connection's own info; the child data link uses
                    // a separate child connection.
                    stack.IsoCan = new DatalinkLayerHandler(connection.Info);
                }

                return stack.IsoCan;
            }
        }

        /// <summary>
        /// A second data link on the same adapter, through a child connection on the ISO 11898
        /// protocol.
        /// </summary>
        public ILogicalLinkControlServices GetIsoCanChildInternal(IConnection connection)
        {
            lock (this.syncObject)
            {
                Stack stack = this.GetStack(connection);
                if (stack.IsoCanChild == null)
                {
                    // A child connection on ISO 11898 is opened only when the stack has no child
                    // data link, which happens once unless FreeIsoCanInternal cleared it.
                    IConnectionInfo childInfo = connection.ConnectChild(Iso11898DataLinkLayer.Protocol);
                    stack.IsoCanChild = new DatalinkLayerHandler(childInfo);
                }

                return stack.IsoCanChild;
            }
        }

        /// <summary>
        /// Searches every stack for the handler. It returns true after clearing and disposing it,
        /// and false when no stack holds it or when the network layer still sits on it. The field
        /// is cleared before Dispose, so no lookup can hand out the disposed handler.
        /// </summary>
        public bool FreeIsoCanInternal(ILogicalLinkControlServices dlHandler)
        {
            lock (this.syncObject)
            {
                foreach (var stack in this.stacks.Values)
                {
                    // A data link the network layer still uses is not freed.
                    if (stack.IsoCan == dlHandler && stack.Iso157652 == null)
                    {
                        stack.IsoCan = null;
                        (dlHandler as IDisposable)?.Dispose();
                        return true;
                    }

                    if (stack.IsoCanChild == dlHandler)
                    {
                        stack.IsoCanChild = null;
                        (dlHandler as IDisposable)?.Dispose();
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// The CheckFor methods build nothing and give null when the connection has no stack or the
        /// layer is not built yet.
        /// </summary>
        public IDiagnosticServices CheckForIso14229Internal(IConnection connection)
        {
            return this.Find(connection)?.Iso14229;
        }

        public IEmissionsRelatedDiagnosticServices CheckForIso15031Internal(IConnection connection)
        {
            return this.Find(connection)?.Iso15031;
        }

        public ICommunicationServices CheckForIso157652Internal(IConnection connection)
        {
            return this.Find(connection)?.Iso157652;
        }

        public ILogicalLinkControlServices CheckForIsoCanInternal(IConnection connection)
        {
            return this.Find(connection)?.IsoCan;
        }

        public ILogicalLinkControlServices CheckForIsoCanChildInternal(IConnection connection)
        {
            return this.Find(connection)?.IsoCanChild;
        }

        /// <summary>
        /// A mock creates the stack if needed and subscribes to Closing like a built stack.
        /// Settings are not applied and no monitor is registered. A null nwLayer keeps the current
        /// network layer.
        /// </summary>
        public void AddMock(IDiagnosticServices appLayer, IConnection connection, ICommunicationServices nwLayer = null)
        {
            lock (this.syncObject)
            {
                Stack stack = this.GetStack(connection);
                stack.Iso14229 = appLayer;
                stack.Iso157652 = nwLayer ?? stack.Iso157652;
            }
        }

        public void AddMock(IEmissionsRelatedDiagnosticServices appLayer, IConnection connection, ICommunicationServices nwLayer = null)
        {
            lock (this.syncObject)
            {
                Stack stack = this.GetStack(connection);
                stack.Iso15031 = appLayer;
                stack.Iso157652 = nwLayer ?? stack.Iso157652;
            }
        }

        #endregion

        #region Lookups

        /// <summary>
        /// Linear search over all stacks. When no stack holds appLayer, FirstOrDefault yields a
        /// default pair, whose Key is null.
        /// </summary>
        public IConnection GetConnection(IDiagnosticServices appLayer)
        {
            lock (this.syncObject)
            {
                return this.stacks.FirstOrDefault(s => s.Value.Iso14229 == appLayer).Key;
            }
        }

        public IConnection GetConnection(IEmissionsRelatedDiagnosticServices appLayer)
        {
            lock (this.syncObject)
            {
                return this.stacks.FirstOrDefault(s => s.Value.Iso15031 == appLayer).Key;
            }
        }

        /// <summary>
        /// Snapshot of the keys, so Dispose can close connections while iterating.
        /// </summary>
        public IList<IConnection> GetConnections()
        {
            lock (this.syncObject)
            {
                return this.stacks.Keys.ToList();
            }
        }

        /// <summary>
        /// Gives null for a connection without ISO 15765 settings; this lookup takes no lock.
        /// </summary>
        public IIso15765NetworkLayerSettings GetNetworkLayerSettings(IConnection connection)
        {
            return (connection.Settings.CommunicationSettings as IIso15765Settings)?.NetworkLayerSettings;
        }

        /// <summary>
        /// The longest message that fits both the network layer and the block length the control
        /// unit reports.
        /// </summary>
        public int GetMaxPossibleMessageLength(IDiagnosticServices applicationLayer, ulong maxEcuBlockLength)
        {
            // Example: a network layer limit of 4095 and an ECU block length of 4093 give 4093.
            // With no connection or no network layer, int.MaxValue stands in for the network layer
            // limit, so an ECU block length of 65536 gives 65536.
            IConnection connection = this.GetConnection(applicationLayer);
            ICommunicationServices networkLayer = connection != null ? this.CheckForIso157652Internal(connection) : null;
            ulong networkLayerMax = (ulong)(networkLayer != null ? networkLayer.MaxMessageLength : int.MaxValue);
            return (int)Math.Min(networkLayerMax, maxEcuBlockLength);
        }

        /// <summary>
        /// The APCI service of the connection, set up for its RP1210 client on first demand.
        /// </summary>
        public IApciService GetApciCommunication(IConnection connection)
        {
            // The service is chosen before the lock, so every call uses the override if one is set
            // at that moment.
            IApciService service = this.UsedApciService ?? ApciService.Service;
            lock (this.syncObject)
            {
                if (!this.apciConnections.Contains(connection))
                {
                    string apciDllVersion, rp1210DllVersion, rp1210ApiVersion, currentFwVersion, recommendedFwVersion;
                    // The version strings returned through the out parameters are not used here.
                    service.UseRp1210Communication(connection, Apci.apciPW, out apciDllVersion, out rp1210DllVersion, out rp1210ApiVersion, out currentFwVersion, out recommendedFwVersion);
                    this.apciConnections.Add(connection);
                    // A connection with a stack is subscribed twice, once here and once by
                    // GetStack. The second ConnectionClosing run finds no stack and returns early.
                    connection.Closing += this.ConnectionClosing;
                }
            }

            return service;
        }

        /// <summary>
        /// No ISO 13400 transport layer is built by this broker.
        /// </summary>
        public IIso13400Tcp GetIso13400Tcp(IConnection connection)
        {
            // Always throws; callers needing ISO 13400 must handle NotSupportedException.
            throw log.Both.Error(new NotSupportedException(string.Format("No ISO 13400 (DoIP) transport is available on connection {0}.", connection)));
        }

        /// <summary>
        /// The TEA2 login encryption is not part of this library.
        /// </summary>
        public void CalculateTea2EncryptedLoginInternal(byte passwordHigh, byte passwordLow, byte[] encryptionData, out byte encryptedPasswordHigh, out byte encryptedPasswordLow)
        {
            // Always throws NotSupportedException, and no out values are produced.
            throw log.Both.Error(new NotSupportedException("The TEA2 encrypted login is not available."));
        }

        #endregion

        /// <summary>
        /// Takes the lock itself, so CheckFor methods can call it without holding syncObject.
        /// </summary>
        private Stack Find(IConnection connection)
        {
            lock (this.syncObject)
            {
                Stack stack;
                return this.stacks.TryGetValue(connection, out stack) ? stack : null;
            }
        }

        /// <summary>
        /// Does not lock, so callers must hold syncObject. The Closing handler is attached only
        /// when the entry is first created.
        /// </summary>
        private Stack GetStack(IConnection connection)
        {
            Stack stack;
            if (!this.stacks.TryGetValue(connection, out stack))
            {
                stack = new Stack();
                this.stacks.Add(connection, stack);
                connection.Closing += this.ConnectionClosing;
            }

            return stack;
        }

        /// <summary>
        /// The layers of a closing connection are disposed from the top down.
        /// </summary>
        private void ConnectionClosing(IConnection connection)
        {
            // Bookkeeping changes happen under the lock. Disposal happens after it is released, so
            // layer disposal code never runs while the shared lock is held.
            Stack stack;
            lock (this.syncObject)
            {
                this.apciConnections.Remove(connection);
                if (!this.stacks.TryGetValue(connection, out stack))
                {
                    return;
                }

                this.stacks.Remove(connection);
                // Only the network layer's monitor is removed; monitors added through
                // InitMonitoring stay listed.
                if (stack.Iso157652 is IMonitorable monitorable)
                {
                    this.monitors.Remove(monitorable.Monitor);
                }
            }

            // Disposal runs from the top down: the application layers, then the network layer,
            // then both data links, so no layer outlives the one it sits on.
            stack.Iso15031?.Dispose();
            stack.Iso14229?.Dispose();
            (stack.Iso157652 as IDisposable)?.Dispose();
            (stack.IsoCan as IDisposable)?.Dispose();
            (stack.IsoCanChild as IDisposable)?.Dispose();
        }

        public void Dispose()
        {
            foreach (var connection in this.GetConnections())
            {
                // Unsubscribing first means a later Closing event from the connection does not run
                // the teardown a second time for it.
                connection.Closing -= this.ConnectionClosing;
                this.ConnectionClosing(connection);
            }
        }
    }
}
