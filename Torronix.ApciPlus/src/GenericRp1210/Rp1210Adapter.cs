/*
 * Describes one RP1210 adapter device by reading its vendor ini file, and drives connecting,
 * pinging and disconnecting it through abstract driver calls that subclasses supply. The
 * constructor finds and parses the ini file once. The baud rate, channel, format and protocol
 * queries all read that parsed file. The Connect overloads fill in default adapter or
 * communication settings. InternalConnect then checks the bus speed, takes a machine-wide named
 * mutex, locks a process-wide static object, builds the connect string and calls ClientConnect.
 * Ping uses the same locking order and sorts the resulting error code into an availability state,
 * or rethrows it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.DoIP;
using Torronix.ApciPlus.DoIP.Iso13400;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Rp1210;
using Torronix.ApciPlus.Tools;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.GenericRp1210
{
    /// <summary>
    /// Base for a concrete driver binding: subclasses supply the protocol list, default adapter
    /// settings and the raw driver calls, while this class supplies ini lookups, connect-string
    /// building and serialization of all driver access.
    /// </summary>
    public abstract class Rp1210Adapter : IRp1210, IAdapter
    {
        #region Privates

        /// <summary>
        /// Null when the constructor could not read the file. GetFromInifile checks for that, but
        /// the direct IniFile calls in GetProtocolSpeed do not, so they throw and are caught by
        /// their callers' logging catch blocks.
        /// </summary>
        internal readonly IniFileParser IniFile;
        /// <summary>
        /// Set to -1 when the TimestampWeight key is missing or not an integer, and left at 0 when
        /// the ini file itself could not be read.
        /// </summary>
        protected int timestampWeightFromIni;

        /// <summary>
        /// Transmit and receive buffer sizes passed to every ClientConnect and driver ping made by
        /// this class.
        /// </summary>
        internal const int DefaultTxBuffer = 16384;
        internal const int DefaultRxBuffer = 16384;

        /// <summary>
        /// Also serves as the lower bound in BaudSanityCheck and as the first entry of the expanded
        /// J1587 list in GetBaudrates.
        /// </summary>
        internal const uint DefaultJ1587BusSpeed = 9600;
        internal const uint DefaultCanBusSpeed = 500000;
        
        /// <summary>
        /// A named mutex is shared by all processes on the machine, so only one connect or ping
        /// runs at a time system-wide. It is null if creation failed, and ReserveExclusiveAccess
        /// then grants access without waiting.
        /// </summary>
        private readonly Mutex mutex;
        /// <summary>
        /// How long ReserveExclusiveAccess waits, ten seconds; a timeout makes Connect and Ping
        /// throw.
        /// </summary>
        private const int ReserveTimeoutMs = 10000;

        private readonly string name;
        private readonly string description;
        private readonly short deviceId;

        protected const int VersionMaxLength = 1;
        protected const int DescriptionMaxLength = 79;

        protected const string VendorInformation = "VendorInformation";
        private const string RP1210Version = "Rp1210";

        /// <summary>
        /// Full path of the vendor ini file, kept for warning messages.
        /// </summary>
        internal string iniFilePath;
        /// <summary>
        /// Version letter, set only by GetRP1210FromIniFile and null until that runs.
        /// </summary>
        internal string rp1210;

        #endregion

        #region Abstract members

        public abstract IProtocol[] Protocols { get; }

        public abstract IAdapterSettings GetDefaultAdapterSettings(IProtocol protocol);

        public abstract int TimestampWeight { get; }

        /// <summary>
        /// InternalConnect wraps any exception thrown here into a ConnectException and closes a
        /// connection that was already returned.
        /// </summary>
        public abstract IRp1210Connection ClientConnect(short deviceId, string protocol,
            int txBufferSize, int rcvBufferSize, short isAppPacketizingIncomingMsgs);

        internal abstract Exception TryClientConnect(
            short deviceId, string protocol, int txBufferSize,
            int rcvBufferSize, short isAppPacketizingIncomingMsgs,
            out IRp1210Connection connection);

        /// <summary>
        /// Returns null on success; a non-null result is wrapped by the private TryPingAdapter and
        /// classified by AdapterAvailable.
        /// </summary>
        internal abstract Exception TryPingAdapter(short deviceId, string protocol, int txBufferSize,
            int rcvBufferSize, short isAppPacketizingIncomingMsgs);

        public abstract void ReadVersion(out string dllMajorVersion, out string dllMinorVersion,
            out string apiMajorVersion, out string apiMinorVersion);

        public abstract short GetErrorMsg(short errorCode, out string description);

        public abstract IHardwareStatus GetHardwareStatus(IConnection connection);

        #endregion

        protected Rp1210Adapter(string name, string description, short deviceId, string rp1210Name)
        {
            try
            {
                // If a mutex of this name already exists, the constructor opens it instead of
                // creating one; initiallyOwned false means no thread holds it after construction.
                mutex = new Mutex(false, "Rp1210ConnectMutex");
            }
            catch (Exception)
            {
                // Any failure leaves the adapter without cross-process locking instead of failing
                // construction.
                mutex = null;
            }

            this.name = name;
            this.description = description;
            this.deviceId = deviceId;
            Rp1210Name = rp1210Name;

            // Despite its name, the variable holds the file name with its extension replaced by
            // ini, e.g. rp1210Name ABC gives ABC.ini, which is then placed in the shared ini
            // folder.
            var fileWithoutExtension = Path.ChangeExtension(rp1210Name, "ini");
            this.iniFilePath = Path.Combine(FileSystem.FolderForInifiles, fileWithoutExtension);

            // Try to read the inifile
            try
            {
                // Any parse or lookup failure in this block discards the parser entirely, so later
                // lookups behave as if no file exists.
                IniFile = new IniFileParser(iniFilePath);
                if (!int.TryParse(this.GetFromInifile(VendorInformation, "TimestampWeight"), out timestampWeightFromIni))
                {
                    timestampWeightFromIni = -1;
                }

            }
            catch (Exception)
            {
                IniFile = null;
            }
        }

        public string Name
        {
            get { return name; }
        }

        public string Description
        {
            get { return description; }
        }

        public short DeviceId
        {
            get { return deviceId; }
        }

        /// <summary>
        /// Set once at construction; it is also the base of the ini file name and one of the two
        /// keys compared in Equals.
        /// </summary>
        public string Rp1210Name { get; private set; }

        public virtual bool SupportsCanAutoBaud
        {
            get
            {
                try
                {
                    bool canAutoBaudSupport;
                    // Both conditions are needed. CANAutoBaud must parse as boolean true;
                    // bool.TryParse accepts true in any case but not 1. The CAN ProtocolSpeed list
                    // must also contain the exact, case-sensitive, untrimmed item Auto. For
                    // example, 500000,Auto gives true, but 500000, Auto gives false.
                    if (bool.TryParse(GetFromInifile(VendorInformation, "CANAutoBaud"), out canAutoBaudSupport) && canAutoBaudSupport)
                    {
                        var baudrates = GetProtocolSpeeds("CAN");
                        if (baudrates != null)
                        {
                            if (baudrates.Contains("Auto"))
                            {
                                return true;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Failures such as a missing parser or a missing Protocols key are logged and
                    // reported as no auto-baud support.
                    log.Both.Warn($"Error reading ini file ({this.iniFilePath}): {e.Message}");
                }
                return false;
            }
        }

        public virtual IEnumerable<uint> GetBaudrates(IProtocol protocol)
        {
            try
            {
                // When no section matches this device and protocol, protocolSpeeds is null, so Any
                // throws and the catch below returns an empty array.
                var protocolSpeeds = GetProtocolSpeeds(Rp1210ConnectionString.GetRp1210Name(protocol));

                // The item all, in any case, expands to a fixed list only for J1587 and the two
                // CAN protocols; for other protocols all is not a number and is dropped below.
                if (protocolSpeeds.Any(p => p.Equals("all", StringComparison.OrdinalIgnoreCase)))
                {
                    if (protocol == SaeJ1587.Protocol)
                    {
                        return new uint[]
                                {
                                    DefaultJ1587BusSpeed,
                                    14400,
                                    19200,
                                    38400,
                                    57600,
                                    115200
                                };
                    }
                    if (protocol == Iso15765NetworkLayer.Protocol || protocol == Iso11898DataLinkLayer.Protocol)
                    {
                        return new uint[]
                                {
                                    125,
                                    250,
                                    500,
                                    1000
                                };
                    }
                }

                // Each comma item is parsed and non-numbers are dropped, e.g. 9600,19200,Auto
                // yields 9600 and 19200. The sequence is lazy, so parsing happens when the caller
                // enumerates it.
                return protocolSpeeds
                    .Select(p => { uint baud; return uint.TryParse(p, out baud) ? baud : 0; })
                    .Where(b => b != 0);

            }
            catch (Exception e)
            {
                log.Both.Warn($"Error reading ini file ({this.iniFilePath}): {e.Message}");
            }
            return new uint[0];
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", 
            Justification="No need because used multiple times for different data")]
        [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes")]
        private string[] GetProtocolSpeeds(string protocolString)
        {

            var speeds = GetProtocolSpeed(protocolString);

            return speeds?.Split(',');
        }

        private string GetProtocolSpeed(string protocolString)
        {
            // Protocols lists section suffixes, e.g. 1,2 names ProtocolInformation1 and
            // ProtocolInformation2. The first section whose Devices list contains this device id
            // and whose ProtocolString matches exactly, case-sensitive, supplies the speed string.
            var protocolInformationList = IniFile.GetSettingIgnoreCase(VendorInformation, "Protocols").Split(',').Select(i => "ProtocolInformation" + i);

            foreach (var protocolInformation in protocolInformationList)
            {
                if (IniFile.GetSettingIgnoreCase(protocolInformation, "Devices").Split(',').Contains(deviceId.ToString()) &&
                    IniFile.GetSettingIgnoreCase(protocolInformation, "ProtocolString").Equals(protocolString))
                {
                    return IniFile.GetSettingIgnoreCase(protocolInformation, "ProtocolSpeed");
                }
            }

            return null;
        }

        public virtual int GetNumberOfChannels(IProtocol protocol)
        {
            // The section name is built by appending the invariant-formatted id, e.g. device 2
            // reads DeviceInformation2.
            string deviceInformation = "DeviceInformation" + deviceId.ToString(CultureInfo.InvariantCulture);

            return NumberOfChannelsFromIniFile(protocol, deviceInformation);
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
        internal int NumberOfChannelsFromIniFile(IProtocol protocol, string deviceInformation)
        {
            int numberOfChannels;
            string channels = null;

            // Protocols comes from the subclass, so an unsupported protocol reports zero channels
            // without touching the ini file.
            if (!Protocols.Contains(protocol))
            {
                return 0;
            }

            if (protocol is Iso15765NetworkLayer)
            {
                channels = GetFromInifile(deviceInformation, "MultiISO15765Channels");
            }
            else if (protocol is Iso11898DataLinkLayer)
            {
                channels = GetFromInifile(deviceInformation, "MultiCANChannels");
            }

            // Only the ISO15765 and CAN protocols have channel keys; any other protocol, or a
            // missing or non-numeric value, falls to the default below.
            if (int.TryParse(channels, out numberOfChannels))
            {
                return numberOfChannels;
            }
            else
            {
                return 1;   //If the connection is found at all, it has at least one channel
            }
        }

        public override string ToString()
        {
            return string.Format("Rp1210Adapter[{0}, {1}, {2}]", Rp1210Name, name, deviceId);
        }

        #region Supported Message Formats

        /// <summary>
        /// Reads a comma list of format numbers through ToIntList, and a null lookup yields an
        /// empty list. The three properties below follow the same pattern, each with its own key.
        /// </summary>
        internal virtual IList<Int32> J1939FormatsSupported
        {
            get
            {
                string formats = GetFromInifile(VendorInformation, "J1939FormatsSupported");
                if (formats == null)
                {
                    return new List<Int32>();
                }
                return ToIntList(formats);
            }
        }

        internal virtual IList<Int32> J1708FormatsSupported
        {
            get
            {
                string formats = GetFromInifile(VendorInformation, "J1708FormatsSupported");
                if (formats == null)
                {
                    return new List<Int32>();
                }
                return ToIntList(formats);
            }
        }

        internal virtual IList<Int32> Iso15765FormatsSupported
        {
            get
            {
                string formats = GetFromInifile(VendorInformation, "ISO15765FormatsSupported");
                if (formats == null)
                {
                    return new List<Int32>();
                }
                return ToIntList(formats);
            }
        }

        internal virtual IList<Int32> CANFormatsSupported
        {
            get
            {
                string formats = GetFromInifile(VendorInformation, "CANFormatsSupported");
                if (formats == null)
                {
                    return new List<Int32>();
                }
                return ToIntList(formats);
            }
        }

        #endregion
        
        /// <summary>
        /// Gets all protocols that are available for this device in the ini file
        /// </summary>
        protected virtual List<string> GetProtocolsFromIniFile()
        {
            // Get all protocols available (from vendorinformation)
            var protocols = GetFromInifile(VendorInformation, "Protocols").Split(',');
            // Entries keep the order of the Protocols key, and a ProtocolString found in several
            // matching sections is added once per section.
            var protocolsList = new List<string>();

            foreach (string p in protocols)
            {
                // For each protocol, read protocol information
                string section = String.Format("ProtocolInformation{0}", p);

                // Get devices available for the protocol
                string[] devices = GetFromInifile(section, "Devices").Split(',');

                // Check if device id matches this adapter's device id
                if (devices.Contains(deviceId.ToString()))
                {
                    // Device id match, add protocol string for protocol
                    string data = GetFromInifile(section, "ProtocolString");
                    protocolsList.Add(data);
                }
            }

            return protocolsList;
        }

        /// <summary>
        /// Unlike GetBaudrates, unparseable items are kept as 0 rather than dropped, because
        /// int.TryParse sets y to 0 on failure, e.g. 1,2,x gives 1, 2, 0.
        /// </summary>
        private static IList<int> ToIntList(string format)
        {
            return format.Split(',')
                .Select(
                    x =>
                    {
                        var y = 0;
                        int.TryParse(x, out y);
                        return y;
                    })
                .ToList();
        }

        /// <summary>
        /// Returns true when this thread now owns the named mutex or when there is no mutex;
        /// returns false only after the wait times out.
        /// </summary>
        private bool ReserveExclusiveAccess()
        {
            bool ret;

            if (mutex != null)
            {
                try
                {
                    ret = mutex.WaitOne(ReserveTimeoutMs);
                }
                catch (AbandonedMutexException)
                {
                    // AbandonedMutexException means a previous holder ended without releasing; the
                    // wait still gives this thread ownership, so it releases that ownership and
                    // waits again for a normal acquisition.
                    mutex.ReleaseMutex();
                    ret = mutex.WaitOne(ReserveTimeoutMs);
                }
            }
            else
            {
                return true;
            }

            return ret;
        }

        /// <summary>
        /// Must be paired with a successful ReserveExclusiveAccess on the same thread, since
        /// ReleaseMutex requires ownership; with no mutex it does nothing.
        /// </summary>
        private void FreeExclusiveAccess()
        {
            if (mutex != null)
            {
                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// The four Connect overloads differ only in which half of the settings comes from
        /// defaults; all end in InternalConnect.
        /// </summary>
        public IConnection Connect(IProtocol protocol)
        {
            IAdapterSettings adapterSettings = GetDefaultAdapterSettings(protocol);
            ICommunicationSettings communicationSettings = GetDefaultCommunicationSettings(protocol);

            return Connect(new ConnectionSettings(adapterSettings, communicationSettings));
        }

        public IConnection Connect(ICommunicationSettings communicationSettings)
        {
            // Default adapter settings are chosen by the protocol recorded in the given
            // communication settings.
            IAdapterSettings adapterSettings = GetDefaultAdapterSettings(communicationSettings.AdapterProtocol);
            return Connect(new ConnectionSettings(adapterSettings, communicationSettings));
        }

        public IConnection Connect(IProtocol protocol, IAdapterSettings adapterSettings)
        {
            ICommunicationSettings communicationSettings = GetDefaultCommunicationSettings(protocol);

            return Connect(new ConnectionSettings(adapterSettings, communicationSettings));
        }

        public IConnection Connect(IConnectionSettings settings)
        {
            return InternalConnect(settings);
        }

        internal virtual Connection InternalConnect(IConnectionSettings settings)
        {
            // Checking runs before the mutex is taken, so bad settings throw ArgumentException
            // directly instead of being wrapped in ConnectException.
            BaudSanityCheck(settings);

            // The cross-process mutex is always taken first, then the process-wide
            // rp1210SyncObject. Ping and the private TryPingAdapter use the same order, so two
            // threads never wait on each other in opposite order.
            if (!ReserveExclusiveAccess())
            {
                throw log.Both.Error(new Exception("Failed to reserve access to adapter. Should not occur."));
            }

            IRp1210Connection connection = null;
            try
            {
                lock (rp1210SyncObject)
                {
                    var connectString = this.GetConnectionString(settings.CommunicationSettings, settings.AdapterSettings);
                    log.Both.State("Calling ClientConnect(\"{0}\")", connectString);
                    // The connection is assigned before the remaining steps, so the catch can
                    // close it if any of them throws.
                    connection = ClientConnect(deviceId, connectString, DefaultTxBuffer, DefaultRxBuffer, 0);
                    // CurrentBusSpeed is recorded only after ClientConnect succeeded; adapter
                    // settings of other types are skipped because the cast yields null.
                    UpdateCurrentBusSpeed(settings.AdapterSettings as Rp1210AdapterSettingsBase);
                    var adapterInfo = new Rp1210Info(connection);
                    var result = new Connection(this, adapterInfo, settings);
                    // EOL is turned off only when the driver connection supports it and the
                    // settings request it.
                    if (connection is IConnectionWithEol connectionWithEol)
                    {
                        if (settings.AdapterSettings.ForceEolOff)
                        {
                            connectionWithEol.SetEolOff();
                        }
                    }
                    return result;
                }
            }
            catch (Exception e)
            {
                // A null connection means ClientConnect itself failed, so there is nothing to
                // close.
                if (connection != null)
                {
                    connection.ClientDisconnect();
                }

                throw log.Both.Error(new ConnectException(e));
            }
            finally
            {
                // Runs on success and failure alike, releasing the mutex even when the return
                // happens inside the lock.
                FreeExclusiveAccess();
            }
        }

        /// <summary>
        /// Only the CAN-based and J1587 protocols are range checked; other protocols pass
        /// unchecked. Bounds are inclusive, e.g. 500000 passes for ISO15765 and 9600 passes for
        /// J1587, while 4800 fails.
        /// </summary>
        private static void BaudSanityCheck(IConnectionSettings settings)
        {
            if ((settings.CommunicationSettings.AdapterProtocol == Iso15765NetworkLayer.Protocol) ||
                (settings.CommunicationSettings.AdapterProtocol == Iso11898DataLinkLayer.Protocol))
            {
                if (settings.AdapterSettings.BusSpeed < 125000 || settings.AdapterSettings.BusSpeed > 1000000)
                {
                    throw new ArgumentException("Bus speed for Iso15765 must be between 125 and 1000000 kbit/s.");
                }
            }
            if (settings.CommunicationSettings.AdapterProtocol == SaeJ1587.Protocol)
            {
                if (settings.AdapterSettings.BusSpeed < DefaultJ1587BusSpeed || settings.AdapterSettings.BusSpeed > 115200)
                {
                    throw new ArgumentException("Bus speed for SaeJ1587 must be between 9600 and 115200 bit/s.");
                }
            }
        }

        private void UpdateCurrentBusSpeed(Rp1210AdapterSettingsBase rp1210AdapterSettingsBase)
        {
            if (rp1210AdapterSettingsBase != null)
            {
                rp1210AdapterSettingsBase.CurrentBusSpeed = rp1210AdapterSettingsBase.BusSpeed;
            }
        }

        /// <summary>
        /// Pings with J1587 default settings, whatever protocols the adapter really has. Returns
        /// null on success, or the driver's exception wrapped in ConnectException. When called from
        /// Ping, the mutex and lock are already held. Both are reentrant for the owning thread, so
        /// the nested reservation succeeds and is released by its own finally.
        /// </summary>
        private Exception TryPingAdapter()
        {
            IAdapterSettings defaultAdapterSettings = GetDefaultAdapterSettings(SaeJ1587.Protocol);
            ICommunicationSettings defaultCommunicationSettings = GetDefaultCommunicationSettings(SaeJ1587.Protocol);
            if (!ReserveExclusiveAccess())
            {
                throw log.Both.Error(new Exception("Failed to reserve access to adapter. Should not occur."));
            }

            try
            {
                lock (rp1210SyncObject)
                {
                    Exception info = TryPingAdapter(deviceId, GetConnectionString(defaultCommunicationSettings, defaultAdapterSettings), DefaultTxBuffer, DefaultRxBuffer, 0);
                    if (info != null)
                    {
                        return new ConnectException(info);
                    }
                }
            }
            finally
            {
                FreeExclusiveAccess();
            }

            return null;
        }

        /// <summary>
        /// Checks run by runtime type in the order listed, so the first match wins; any other
        /// protocol throws ArgumentException. Io shares the ISO15765 defaults.
        /// </summary>
        public virtual ICommunicationSettings GetDefaultCommunicationSettings(IProtocol protocol)
        {
            if (protocol is SaeJ1587)
            {
                return SaeJ1587Settings.Default;
            }
            if (protocol is Iso15765NetworkLayer)
            {
                return Communication.Iso15765.Iso15765Settings.Default;
            }
            if (protocol is Io)
            {
                return Communication.Iso15765.Iso15765Settings.Default;
            }
            if (protocol is Iso11898DataLinkLayer)
            {
                return Communication.Iso15765.Iso15765OnIsoCanSettings.Default;
            }
            if (protocol is Iso13400UdpIPv4)
            {
                return Iso13400UdpIPv4Settings.Default;
            }
            if (protocol is Iso13400UdpIPv6)
            {
                return Iso13400UdpIPv6Settings.Default;
            }
            if (protocol is Iso13400NetworkLayer)
            {
                return DoipDirectCommunicationSetting.Default;
            }
            if (protocol is SaeJ1939)
            {
                return SaeJ1939Settings.Default;
            }

            throw log.Both.Error(new ArgumentException("Unsupported Protocol", "protocol"));
        }

        /// <summary>
        /// Adapter-level parameters are appended first and protocol-level ones second, so the
        /// connect string carries both. Only Rp1210AdapterSettingsBase can supply them; any other
        /// adapter settings throw.
        /// </summary>
        internal string GetConnectionString(ICommunicationSettings communicationSettings, IAdapterSettings adapterSettings)
        {
            string result;
            if (adapterSettings is Rp1210AdapterSettingsBase rp1210AdapterSettingsBase)
            {
                var protocol = communicationSettings.AdapterProtocol;
                var connectString = new Rp1210ConnectionString(protocol);
                var parameters = rp1210AdapterSettingsBase.GetRp1210ConnectParameters(protocol);
                connectString.AddRange(parameters);

                if (communicationSettings is IRp1210Settings rp1210Settings)
                {
                    parameters = rp1210Settings.GetRp1210ConnectParameters(protocol);
                    connectString.AddRange(parameters);
                }

                result = connectString.ToString();
            }
            else
            {
                throw log.Both.Error(new ArgumentException("Wrong kind of IAdapterSettings", "adapterSettings"));
            }

            return result;
        }

        /// <summary>
        /// Takes only the in-process lock, not the named mutex. Connections whose carrier is not an
        /// IRp1210Connection are left untouched. Info is marked disconnected only after
        /// ClientDisconnect returns without throwing.
        /// </summary>
        public virtual void Disconnect(IConnection connection)
        {
            using (log.Private.DebugMethod("Disconnect"))
            {
                lock (rp1210SyncObject)
                {
                    if (connection.Info.Carrier is IRp1210Connection rp1210Connection)
                    {
                        log.Both.State("ClientDisconnect for connection: {0}", (object)connection);
                        rp1210Connection.ClientDisconnect();
                        connection.Info.SetDisconnected();
                    }
                }
            }      

        }

        /// <summary>
        /// Returns Available when the ping succeeds. Otherwise the out exception carries the
        /// ConnectException, and AdapterAvailable chooses Busy or Unavailable, or
        /// rethrows it.
        /// </summary>
        public virtual Availability Ping(out Exception exception)
        {
            if (!ReserveExclusiveAccess())
            {
                throw log.Both.Error(new Exception("Failed to reserve access to adapter. Should not occur."));
            }

            try
            {
                lock (rp1210SyncObject)
                {
                    exception = TryPingAdapter();
                    if (exception != null)
                    {
                        return AdapterAvailable(exception);
                    }
                    return Availability.Available;
                }
            }
            finally
            {
                FreeExclusiveAccess();
            }
        }

        protected Availability AdapterAvailable(Exception exception)
        {
            // The code starts at None. A UwaAdminException provides its own code, and an inner
            // Rp1210Exception, checked second, overrides it.
            var errorCode = ErrorCodes.None;
            if (exception is UwaAdminException uwaAdminException)
            {
                errorCode = uwaAdminException.ErrorCode;
            }

            if (exception != null
                && exception.InnerException != null
                && exception.InnerException is Rp1210Exception rp1210Exception)
            {
                errorCode = rp1210Exception.ErrorCode;
            }

            // Already-open or already-connected codes mean the adapter is present, so they count
            // as available. Busy, reserved or in-use codes mean someone else holds it.
            // Configuration, firmware and driver errors are rethrown. Any other code means not
            // available.
            switch (errorCode)
            {
                case ErrorCodes.None:
                case ErrorCodes.ErrAdapterAlreadyOpen:
                case ErrorCodes.ErrAlreadyConnectedToAdapter:
                    return Availability.Available;

                case ErrorCodes.ErrClientAlreadyConnected:
                case ErrorCodes.ErrClientAreaFull:
                case ErrorCodes.ErrDeviceInUse:
                case ErrorCodes.ErrTxQueueFull:
                case ErrorCodes.ErrRxQueueFull:
                case ErrorCodes.ErrClientDisconnected:
                case ErrorCodes.ErrConnectNotAllowed:
                case ErrorCodes.ErrChangeModeFailed:
                case ErrorCodes.ErrMultipleClientsConnected:
                case ErrorCodes.ErrHardwareStatusChange:
                case ErrorCodes.ErrCommandQueueIsFull:
                case ErrorCodes.ErrAdapterBusy:
                case ErrorCodes.ErrBaudrateChangeInProgress:
                case ErrorCodes.ErrConnectionInUse:
                case ErrorCodes.ErrAdapterReserved:
                case ErrorCodes.ErrAdapterLocked:
                    return Availability.Busy;

                case ErrorCodes.ErrDllNotInitialized:
                case ErrorCodes.ErrInvalidClientId:
                case ErrorCodes.ErrFreeMemory:
                case ErrorCodes.ErrNotEnoughMemory:
                case ErrorCodes.ErrInvalidDevice:
                case ErrorCodes.ErrInvalidProtocol:
                case ErrorCodes.ErrTxQueueCorrupt:
                case ErrorCodes.ErrRxQueueCorrupt:
                case ErrorCodes.ErrMessageTooLong:
                case ErrorCodes.ErrCommandNotSupported:
                case ErrorCodes.ErrInvalidCommand:
                case ErrorCodes.ErrTxMessageStatus:
                case ErrorCodes.ErrAddressClaimFailed:
                case ErrorCodes.ErrCannotSetPriority:
                case ErrorCodes.ErrBusOff:
                case ErrorCodes.ErrCouldNotTxAddressClaimed:
                case ErrorCodes.ErrAddressLost:
                case ErrorCodes.ErrCodeNotFound:
                case ErrorCodes.ErrBlockNotAllowed:
                case ErrorCodes.ErrAddressNeverClaimed:
                case ErrorCodes.ErrWindowHandleRequired:
                case ErrorCodes.ErrMaxNotifyExceeded:
                case ErrorCodes.ErrMaxFiltersExceeded:
                case ErrorCodes.ErrIniFileNotInWinDir:
                case ErrorCodes.ErrIniKeyNotFound:
                case ErrorCodes.ErrInvalidKeyString:
                case ErrorCodes.ErrDeviceNotSupported:
                case ErrorCodes.ErrInvalidPortParam:
                case ErrorCodes.ErrInvalidPortResponse:
                case ErrorCodes.ErrCommandTimedOut:
                case ErrorCodes.ErrOsNotSupported:
                case ErrorCodes.ErrCannotSetCanBaudrate:
                case ErrorCodes.ErrCannotSetJ1939Baudrate:
                case ErrorCodes.ErrCannotSetJ1708Baudrate:
                case ErrorCodes.ErrCannotSetIso15765Baudrate:
                case ErrorCodes.ErrJ1708BaudSetNonstandard:
                case ErrorCodes.ErrJ1939BaudSetNonstandard:
                case ErrorCodes.ErrIso15765BaudSetNonstandard:
                case ErrorCodes.ErrCanBaudSetNonstandard:
                case ErrorCodes.ErrBaudrateNotSupported:
                case ErrorCodes.ErrFirmwareUpdateRequired:
                case ErrorCodes.ErrFirmwareMismatch:
                    // Rethrows the same exception object to Ping's caller; the finally blocks
                    // still release the mutex.
                    throw exception;

                default:
                    return Availability.Unavailable;
            }
        }

        /// <summary>
        /// Exposes the process-wide lock so other code in the assembly can serialize its own driver
        /// calls with this class.
        /// </summary>
        internal static object SyncObject => rp1210SyncObject;

        public virtual string Rp1210Version => rp1210;

        /// <summary>
        /// Adapters are equal when both are Rp1210Adapter instances with the same ordinal
        /// Rp1210Name and the same device id; name and description are ignored.
        /// </summary>
        public virtual bool Equals(IAdapter other)
        {
            if (!(other is Rp1210Adapter otherAdapter))
            {
                return false;
            }

            return (this.Rp1210Name == otherAdapter.Rp1210Name) &&
                    (this.deviceId == otherAdapter.deviceId);
        }

        #region internal members

        /// <summary>
        /// Prefixes are checked in order, case-insensitively. A UDP string must also contain
        /// IPVERSION=4 or IPVERSION=6; otherwise it cannot match the TCP prefix and ends at the
        /// unsupported error.
        /// </summary>
        internal static IProtocol EvaluateProtocol(string protocol)
        {
            if (protocol.StartsWith("ISO15765", StringComparison.OrdinalIgnoreCase))
            {
                return Iso15765NetworkLayer.Protocol;
            }
            if (protocol.StartsWith("CAN", StringComparison.OrdinalIgnoreCase))
            {
                return Iso11898DataLinkLayer.Protocol;
            }
            if (protocol.StartsWith("J1708", StringComparison.OrdinalIgnoreCase))
            {
                return SaeJ1587.Protocol;
            }
            if (protocol.StartsWith("ISO13400_UDP", StringComparison.OrdinalIgnoreCase))
            {
                if (protocol.ContainsOrdinalIgnoreCase("IPVERSION=4"))
                {
                    return Iso13400UdpIPv4.Protocol;
                }
                if (protocol.ContainsOrdinalIgnoreCase("IPVERSION=6"))
                {
                    return Iso13400UdpIPv6.Protocol;
                }
            }
            if (protocol.StartsWith("ISO13400_TCP", StringComparison.OrdinalIgnoreCase))
            {
                return Iso13400NetworkLayer.Protocol;
            }
            string message = $"Connect string \"{protocol}\" not supported";
            throw log.Both.Error(new ArgumentException(message));
        }

        internal string GetFromInifile(string section, string value)
        {
            // Returns an empty string when no file was read, so a missing file cannot be told
            // apart from an empty value.
            if (this.IniFile != null)
                return this.IniFile.GetSettingIgnoreCase(section, value);
            else
                return string.Empty;
        }

        internal void GetRP1210FromIniFile()
        {
            // Falls back to B only when the lookup returns null, then upper-cases the result, e.g.
            // b becomes B.
            this.rp1210 = GetFromInifile(VendorInformation, RP1210Version);
            if (this.rp1210 == null)
            {
                this.rp1210 = "B";
            }
            this.rp1210 = this.rp1210.ToUpper();
        }

        #endregion

        #region Privates and statics

        private static readonly DoubleLog log = new DoubleLog(typeof(Rp1210Adapter));
        /// <summary>
        /// Being static, this one lock serializes connect, ping and disconnect across every adapter
        /// instance in the process, alongside the machine-wide mutex.
        /// </summary>
        private static readonly object rp1210SyncObject = new object();

        #endregion
    }
}
