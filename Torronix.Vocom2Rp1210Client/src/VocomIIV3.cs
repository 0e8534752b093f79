/*
 * Wraps a VocomII V3 interface reached over TCP/IP as an RP1210 adapter. Each RP1210 call is
 * forwarded to a single Rp1210OnTcpIp instance, which the constructor creates and Dispose
 * releases. The constructor also fixes the protocol list and two default settings objects: 9600
 * baud for SAE J1587 and 500000 for the CAN-based protocols, both with the same IP address and SSL
 * choice. ReserveAdapter opens an authenticated stream and ReleaseAdapter closes it. ClientConnect
 * turns a returned client id into a carrier object, and the status and version queries later read
 * that carrier back through the connection.
 */
namespace Torronix.Vocom2Rp1210Client
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Net;
    using Torronix.ApciPlus.AuthService;
    using Torronix.ApciPlus.Checking;
    using Torronix.ApciPlus.Communication;
    using Torronix.ApciPlus.Communication.Iso15765;
    using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
    using Torronix.ApciPlus.Error;
    using Torronix.ApciPlus.GenericRp1210;
    using Torronix.ApciPlus.Logging;
    using Torronix.ApciPlus.Rp1210;

    using CIO = ApciPlus.Communication.Io;

    /// <summary>
    /// RP1210 adapter communicating with the VocomII V3 over TCP/IP.
    /// </summary>
    public class VocomIIV3 : Rp1210Adapter, IDetailedVersion, IDisposable
    {
        /// <summary>
        /// Shared by all instances. log.Both.Error returns an exception, which is why failures are
        /// written as throw log.Both.Error(...).
        /// </summary>
        private static readonly DoubleLog log = new DoubleLog(typeof(VocomIIV3));

        private static List<IPAddress> ReservedAdresses = new List<IPAddress>();

        /// <summary>
        /// Every RP1210 call below goes through this field. Dispose sets it to null, so members
        /// that use it fail with a NullReferenceException after disposal.
        /// </summary>
        protected Rp1210OnTcpIp rp1210Dll;

        /// <summary>
        /// Both settings objects are built once in the constructor, and GetDefaultAdapterSettings
        /// hands out these same instances on every call rather than copies.
        /// </summary>
        private Vocom2Rp1210ClienAdapterSettings defaultSettings1708;
        private Vocom2Rp1210ClienAdapterSettings defaultSettingsCan;

        private IProtocol[] protocols;

        private string rp1210Version = string.Empty;
        /// <summary>
        /// 1000 is only the field default; the constructor always replaces it with 100, so
        /// TimestampWeight reports 100.
        /// </summary>
        private int timestampWeight = 1000;

        /// <summary>
        /// Initializes a new instance of the VocomIIV3 class using the specified name.
        /// </summary>
        /// <param name="name">Adapter name.</param>
        /// <param name="description">Adapter description.</param>
        /// <param name="ipAddress">IP address for adapter.</param>
        /// <param name="useSSL">Indicates if communication should be secured through SSL/TLS.</param>
        public VocomIIV3(string name, string description, string ipAddress, bool useSSL)
            : base(name, description, 0, "VcomII32")
        {
            this.InitProtocols();
            // These two values are fixed per instance: every VocomIIV3 reports a timestamp weight
            // of 100 and RP1210 version "c".
            this.timestampWeight = 100;
            this.rp1210Version = "c";
            // Created before the settings and the version query because the call that follows the
            // settings already goes through it.
            this.rp1210Dll = new Rp1210OnTcpIp();
            // The same ipAddress and useSSL feed both objects. ReserveAdapter reads the CAN
            // object's address, so it reaches the same interface that J1587 connections use.
            this.defaultSettings1708 = new Vocom2Rp1210ClienAdapterSettings(ipAddress, 9600, true, useSSL);
            this.defaultSettingsCan = new Vocom2Rp1210ClienAdapterSettings(ipAddress, 500000, false, useSSL);
            // Builders with capacity 80 receive the four version strings during construction.
            // ReadVersion repeats the query later with its own builders.
            var dllMajorVersion = new StringBuilder(80);
            var dllMinorVersion = new StringBuilder(80);
            var apiMajorVersion = new StringBuilder(80);
            var apiMinorVersion = new StringBuilder(80);

            this.rp1210Dll.ReadVersion(dllMajorVersion, dllMinorVersion, apiMajorVersion, apiMinorVersion);
        }

        /// <summary>
        /// The insertion order here is the order Protocols exposes: J1587, ISO 15765, ISO 11898,
        /// J1939.
        /// </summary>
        private void InitProtocols()
        {
            var protocols = new List<IProtocol>();

            protocols.Add(SaeJ1587.Protocol);
            protocols.Add(Iso15765NetworkLayer.Protocol);
            protocols.Add(Iso11898DataLinkLayer.Protocol);
            protocols.Add(SaeJ1939.Protocol);

            this.protocols = protocols.ToArray();
        }

        public override int TimestampWeight
        {
            get
            {
                return this.timestampWeight;
            }
        }

        public override string Rp1210Version
        {
            get
            {
                return this.rp1210Version;
            }
        }

        /// <summary>
        /// All the protocols supported by this adapter.
        /// </summary>
        public override IProtocol[] Protocols
        {
            get
            {
                return this.protocols;
            }
        }

        ///<inheritdoc />
        public override IAdapterSettings GetDefaultAdapterSettings(IProtocol protocol)
        {
            // Matching uses runtime type checks with is, so a subclass of a listed protocol gets
            // the same settings object as its base.
            if (protocol is SaeJ1587)
            {
                return this.defaultSettings1708;
            }
            else if (protocol is Iso15765NetworkLayer || protocol is Iso11898DataLinkLayer || protocol is SaeJ1939 || protocol is CIO)
            {
                return this.defaultSettingsCan;
            }

            // Any protocol not matched above yields null, so callers must check for null or supply
            // their own settings.
            return null;
        }

        public override IHardwareStatus GetHardwareStatus(IConnection connection)
        {
            // Locks the base class SyncObject, so status reads do not interleave with other code
            // locking the same object.
            lock (SyncObject)
            {
                var info = connection.Info;

                Check.NotNull.Require(log, connection.Info, "connection.Info");

                var carrier = info.Carrier as IRp1210Connection;
                Check.NotNull.Require(log, connection.Info.Carrier, "connection.Info");

                byte[] rp1210status;
                // Any result other than ERR_NO_ERRORS throws. On success the raw status bytes are
                // wrapped unchanged in Rp1210HardwareStatus.
                var rp1210Result = carrier.GetHardwareStatus(out rp1210status, 0);

                if (rp1210Result != RP1210_ERRORS.ERR_NO_ERRORS)
                {
                    throw log.Both.Error(new Rp1210Exception(Rp1210Function.ReadVersion, rp1210Result, carrier, this));
                }

                return new Rp1210HardwareStatus(rp1210status);
            }
        }

        /// <summary>
        /// Reserves the Vocom for secure connection.
        /// </summary>
        /// <param name="authService">Authentication service.</param>
        public void ReserveAdapter(IAuthService authService)
        {
            log.Both.State("Reserving adapter for secure communication (SSL/TLS).");

            // Authenticates through authService against the CAN settings' address, which equals
            // the J1587 one. Zero means success; any other value calls ReleaseAdapter before
            // throwing, so the disconnect runs even when authentication fails.
            var result = this.rp1210Dll.StreamConnect(authService, this.defaultSettingsCan.IpAddress);
            if (result != 0)
            {
                this.ReleaseAdapter();
                throw log.Both.Error(new VocomIIV3Exception("The Authentication againts the VocomII  V3 Dongel failed."));
            }
        }

        /// <summary>
        /// Releases the adapter reservation.
        /// </summary>
        public void ReleaseAdapter()
        {
            // Performs no checks of its own; after Dispose it fails because rp1210Dll is null.
            this.rp1210Dll.StreamDisconnect();
        }

        #region Rp1210 commands

        /// <summary>
        /// RP1210_ClientConnect
        /// </summary>
        /// <param name="deviceId">Device id. Returned by Protocol.Connect()</param>
        /// <param name="protocol"></param>
        /// <param name="txBufferSize">0, Max buffer size configurable in registry.</param>
        /// <param name="rcvBufferSize">0, Max buffer size configurable in registry.</param>
        /// <param name="isAppPacketizingIncomingMsgs"></param>
        ///         0 = Driver Packetizes Incoming Messages
        ///         1 = App Packetizes Incoming Messages
        ///         2 = Driver Packetizes Incoming Messages with Echo
        ///         3 = App Packetizes Incoming Messages with Echo
        /// <returns>Returns (d) "ClientID" unique "connection" handle that is used for rest of API calls. It is a value from 0 to 127</returns>
        public override IRp1210Connection ClientConnect(
            short deviceId,
            string protocol,
            int txBufferSize,
            int rcvBufferSize,
            short isAppPacketizingIncomingMsgs)
        {
            IRp1210Connection connection;
            // Delegates to TryClientConnect, which reports failure by returning an exception; this
            // method logs and throws it. On success the out connection is set.
            var exception = this.TryClientConnect(deviceId, protocol, txBufferSize, rcvBufferSize, isAppPacketizingIncomingMsgs, out connection);
            if (exception != null)
            {
                throw log.Both.Error(exception);
            }

            return connection;
        }

        internal override Exception TryClientConnect(
            short deviceId,
            string protocol,
            int txBufferSize,
            int rcvBufferSize,
            short isAppPacketizingIncomingMsgs,
            out IRp1210Connection connection)
        {
            connection = null;

            using (log.Private.DebugMethod("ClientConnect"))
            {
                log.Private.Debug("DeviceId: {0}, Protocol: {1}", deviceId, protocol);

                // A return value from 0 to 127 is a client id; anything outside that range is
                // treated as an error code. Example: 3 yields a carrier with client id 3, while -1
                // or 128 is passed to GetErrorMsg and comes back as an Rp1210Exception.
                short retVal = this.rp1210Dll.ClientConnect(0, deviceId, protocol, txBufferSize, rcvBufferSize, isAppPacketizingIncomingMsgs);

                if (retVal < 0 || retVal > 127)
                {
                    string errorDescription;
                    // The status GetErrorMsg returns is not checked here; when it fails, the
                    // description is an empty string.
                    this.GetErrorMsg(retVal, out errorDescription);
                    return new Rp1210Exception(Rp1210Function.ClientConnect, retVal, this, errorDescription);
                }
                else
                {
                    // The carrier holds the client id, this adapter and the shared rp1210Dll, so
                    // its calls go through the same object this adapter disposes.
                    connection = new VocomIIV3Rp1210Carrier(retVal, this, this.rp1210Dll);
                    return null;
                }
            }
        }

        internal override Exception TryPingAdapter(
            short deviceId,
            string protocol,
            int txBufferSize,
            int rcvBufferSize,
            short isAppPacketizingIncomingMsgs)
        {
            // Uses the same connect call and range check as TryClientConnect, but a valid client
            // id is disconnected at once. No client stays open, and the result is only an
            // exception or null.
            short retVal = this.rp1210Dll.ClientConnect(0, deviceId, protocol, txBufferSize, rcvBufferSize, isAppPacketizingIncomingMsgs);

            if (retVal < 0 || retVal > 127)
            {
                string errorDescription;
                this.GetErrorMsg(retVal, out errorDescription);
                return new Rp1210Exception(Rp1210Function.ClientConnect, retVal, this, errorDescription);
            }
            else
            {
                this.rp1210Dll.ClientDisconnect(retVal);
                return null;
            }
        }

        #endregion
        #region RP1210 Utility Commands

        /// <summary>
        /// RP1210_ReadVersion
        /// </summary>
        /// <param name="dllMajorVersion">Dll major version returned to method </param>
        /// <param name="dllMinorVersion">Dll minor version returned to method</param>
        /// <param name="apiMajorVersion">Api major version returned to method</param>
        /// <param name="apiMinorVersion">Api minor version returned to method</param>
        public override void ReadVersion(out string dllMajorVersion, out string dllMinorVersion, out string apiMajorVersion, out string apiMinorVersion)
        {
            var DllMajorVersion = new StringBuilder(2);
            var DllMinorVersion = new StringBuilder(2);
            var ApiMajorVersion = new StringBuilder(2);
            var ApiMinorVersion = new StringBuilder(2);

            // Nothing is cached, so each call queries the interface again; the out strings are
            // whatever the interface wrote into these builders.
            this.rp1210Dll.ReadVersion(DllMajorVersion, DllMinorVersion, ApiMajorVersion, ApiMinorVersion);

            dllMajorVersion = DllMajorVersion.ToString();
            dllMinorVersion = DllMinorVersion.ToString();
            apiMajorVersion = ApiMajorVersion.ToString();
            apiMinorVersion = ApiMinorVersion.ToString();
        }

        #endregion
        #region RP1210 Reference Commands

        /// <summary>
        /// RP1210_GetErrorMsg
        /// </summary>
        /// <param name="errorCode">Error code returned by a RP1210 function. Calling the RP1210_Error function could return the error code.</param>
        /// <param name="description">Description returned by the underlying DLL</param>
        public override short GetErrorMsg(short errorCode, out string description)
        {
            var msg = new StringBuilder(80);

            // The status code is returned unchanged either way. The description is filled only
            // when the lookup succeeds and is otherwise an empty string, never null.
            short retVal = this.rp1210Dll.GetErrorMsg(errorCode, msg);

            if (retVal == RP1210_ERRORS.ERR_NO_ERRORS)
            {
                description = msg.ToString();
                return retVal;
            }
            else
            {
                description = string.Empty;
                return retVal;
            }
        }

        public override bool SupportsCanAutoBaud
        {
            get { return true; }
        }

        internal override IList<int> J1939FormatsSupported
        {
            get
            {
                // A new list is built on each read, so a caller that changes it does not affect
                // later reads.
                return new List<int>() { 1, 2 };
            }
        }

        public override int GetNumberOfChannels(IProtocol protocol)
        {
            // CAN-based protocols report two channels; every other protocol, J1587 included,
            // reports one.
            if (protocol is Iso11898DataLinkLayer || protocol is Iso15765NetworkLayer || protocol is SaeJ1939)
            {
                return 2;
            }
            else
            {
                return 1;
            }
        }

        #endregion

        protected virtual void Dispose(bool disposing)
        {
            // The finalizer and Dispose release rp1210Dll the same way, and setting the field to
            // null makes a repeated call do nothing.
            if (this.rp1210Dll != null)
            {
                this.rp1210Dll.Dispose();
                this.rp1210Dll = null;
            }
        }

        ~VocomIIV3()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Called after release so the finalizer does not run again for an already released
            // instance.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Gets the firmware version of the Adapter.
        /// </summary>
        /// <param name="connection">A connection to an adapter.</param>
        /// <returns>The firmware version string..</returns>
        public string GetFirmwareVersion(IConnection connection)
        {
            // Only a connection whose Adapter equals this adapter is accepted; any other throws
            // ArgumentException. The carrier is cast to VocomIIV3Rp1210Carrier to obtain the
            // client id for ReadDetailedVersion, and only the third builder is returned.
            if (connection.Adapter.Equals(this))
            {
                StringBuilder dllMajorVersion = new StringBuilder();
                StringBuilder dllMinorVersion = new StringBuilder();
                StringBuilder firmwareVersion = new StringBuilder();
                this.rp1210Dll.ReadDetailedVersion(((VocomIIV3Rp1210Carrier)connection.Info.Carrier).ClientId, dllMajorVersion, dllMinorVersion, firmwareVersion);
                return firmwareVersion.ToString();
            }

            throw log.Both.Error(new ArgumentException("The connection is connected on another adapter."));
        }

        /// <summary>
        /// Gets the dynamic link library (DLL) version of the Adapter.
        /// </summary>
        /// <param name="connection">A connection to an adapter.</param>
        /// <returns>The DLL version string.</returns>
        public string GetDllFileVersion(IConnection connection)
        {
            // Applies the same check and query as GetFirmwareVersion; here the second builder,
            // dllMinorVersion, is the one returned.
            if (connection.Adapter.Equals(this))
            {
                StringBuilder dllMajorVersion = new StringBuilder();
                StringBuilder dllMinorVersion = new StringBuilder();
                StringBuilder firmwareVersion = new StringBuilder();
                this.rp1210Dll.ReadDetailedVersion(((VocomIIV3Rp1210Carrier)connection.Info.Carrier).ClientId, dllMajorVersion, dllMinorVersion, firmwareVersion);
                return dllMinorVersion.ToString();
            }

            throw log.Both.Error(new ArgumentException("The connection is connected on another adapter."));
        }
    }

}
