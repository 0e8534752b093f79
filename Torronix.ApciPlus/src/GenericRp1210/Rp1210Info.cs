/*
 * Network-side information of a connection made through an RP1210 adapter. The carrier is the
 * RP1210 client. Suspending the connection disconnects the client; resuming connects a client
 * again with the connect string of the connection's settings and gives the carrier the new client
 * id. The driver reports a client reconnected under a new id through Rp1210ConnectionCallback.
 * Message filters are set on the client with the RP1210 filter commands: a CAN filter as
 * [CAN type][mask, 4 bytes][header, 4 bytes], an ISO 15765 filter on an ISO 15765 client with the
 * extension mask and header bytes added, and a J1708 filter as the list of MIDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Rp1210;

namespace Torronix.ApciPlus.GenericRp1210
{
    public class Rp1210Info : IConnectionInfo, IParentConnection, ISuspendable, IMessageFilterApplicator
    {
        private static readonly DoubleLog log = new DoubleLog(typeof(Rp1210Info));

        private readonly IRp1210Connection carrier;
        private readonly object syncRoot = new object();
        private volatile bool isDisconnected;
        private ConnectionState state = ConnectionState.Connected;

        public Rp1210Info(IRp1210Connection carrier)
        {
            this.carrier = carrier;
        }

        public event SuspendEvent Changing;

        public bool IsConnected
        {
            get { return !this.isDisconnected && this.state == ConnectionState.Connected; }
        }

        public string Description
        {
            get { return this.carrier.ToString(); }
        }

        public ICarrier Carrier
        {
            get { return this.carrier; }
        }

        public IConnection Connection { get; set; }

        public object SyncRoot
        {
            get { return this.syncRoot; }
        }

        public bool Suspended
        {
            get { return this.state == ConnectionState.Suspended; }
        }

        public ConnectionState State
        {
            get { return this.state; }
        }

        /// <summary>
        /// Asks the adapter through the vendor command whether the link to it is wireless.
        /// </summary>
        public WirelessState IsWireless()
        {
            if (this.isDisconnected)
            {
                return WirelessState.NotConnected;
            }

            var answer = new byte[1];
            if (this.carrier.SendCommand((short)Command.GetWirelessState, answer, (short)answer.Length) != 0)
            {
                return WirelessState.NotSupported;
            }

            return answer[0] != 0 ? WirelessState.Yes : WirelessState.No;
        }

        public void SetDisconnected()
        {
            this.isDisconnected = true;
        }

        /// <summary>
        /// Called by the driver when it has connected the client again; the carrier then uses the
        /// new client id.
        /// </summary>
        public void Rp1210ConnectionCallback(byte connectionEvent, short newClientId)
        {
            log.Private.State("Connection event {0}, new client id {1}.", connectionEvent, newClientId);
            if (this.carrier is IConnectionWithChangableClientId changable)
            {
                changable.SetNewClientId(newClientId);
            }
        }

        public void Suspend(IConnection connection)
        {
            lock (this.syncRoot)
            {
                if (this.state == ConnectionState.Suspended)
                {
                    return;
                }

                this.carrier.ClientDisconnect();
                this.state = ConnectionState.Suspended;
            }

            this.Changing?.Invoke(SuspendEventType.Suspended);
        }

        public bool Resume()
        {
            lock (this.syncRoot)
            {
                if (this.state != ConnectionState.Suspended)
                {
                    return this.state == ConnectionState.Connected;
                }

                this.state = ConnectionState.Reconnecting;
                var adapter = (Rp1210Adapter)this.Connection.Adapter;
                IRp1210Connection newCarrier;
                Exception exception;
                lock (Rp1210Adapter.SyncObject)
                {
                    var connectString = adapter.GetConnectionString(this.Connection.Settings.CommunicationSettings, this.Connection.Settings.AdapterSettings);
                    exception = adapter.TryClientConnect(adapter.DeviceId, connectString, Rp1210Adapter.DefaultTxBuffer, Rp1210Adapter.DefaultRxBuffer, 0, out newCarrier);
                }

                if (exception != null)
                {
                    log.Both.Warn(string.Format("Resume failed: {0}", exception.Message));
                    this.state = ConnectionState.Suspended;
                    return false;
                }

                this.Rp1210ConnectionCallback(0, newCarrier.ClientId);
                this.state = ConnectionState.Connected;
            }

            this.Changing?.Invoke(SuspendEventType.Resumed);
            return true;
        }

        /// <summary>
        /// Throws when the client cannot be connected again.
        /// </summary>
        public void ResumeAndApplySettings()
        {
            if (!this.Resume())
            {
                throw log.Both.Error(new ConnectException(new InvalidOperationException("The RP1210 client could not be connected again.")));
            }

            this.Connection.ApplySettings();
        }

        public void ApplyFilter(IIso11898CanIdentifierFilter filter)
        {
            bool extended = filter.Pattern.ExtensionFlag != 0;
            var command = new List<byte> { (byte)(extended ? CanType.ExtendedCan : CanType.StandardCan) };
            AddValue(command, filter.Mask.Value);
            AddValue(command, filter.Pattern.Value);
            this.SendFilterCommand(Command.SetMessageFilteringForCan, command);
        }

        public void ApplyFilter(IIso15765AddressFilter filter)
        {
            // A CAN client only knows identifier filters.
            if (!(this.Connection?.Protocol is Iso15765NetworkLayer))
            {
                this.ApplyFilter(filter.CanFilter);
                return;
            }

            bool extended = filter.CanFilter.Pattern.ExtensionFlag != 0;
            CanType canType = filter.ExtensionFilter == null
                ? (extended ? CanType.ExtendedCan : CanType.StandardCan)
                : (extended ? CanType.ExtendedCanIso15765Extended : CanType.StandardCanIso15765Extended);
            var command = new List<byte> { (byte)canType };
            AddValue(command, filter.CanFilter.Mask.Value);
            AddValue(command, filter.CanFilter.Pattern.Value);
            command.Add(filter.ExtensionFilter?.Mask ?? 0);
            command.Add(filter.ExtensionFilter?.Pattern ?? 0);
            this.SendFilterCommand(Command.SetMessageFilteringForIso15765, command);
        }

        public void ApplyFilter(ISaeJ1587MidFilter filter)
        {
            this.SendFilterCommand(Command.SetMessageFilteringForJ1708, filter.Mids.ToList());
        }

        private void SendFilterCommand(Command command, List<byte> data)
        {
            short ret = this.carrier.SendCommand((short)command, data.ToArray(), (short)data.Count);
            if (ret != 0)
            {
                throw log.Both.Error(new Rp1210Exception(Rp1210Function.SendCommand, ret, this.carrier, this.Connection?.Adapter));
            }
        }

        private static void AddValue(List<byte> data, uint value)
        {
            data.Add((byte)(value >> 24));
            data.Add((byte)(value >> 16));
            data.Add((byte)(value >> 8));
            data.Add((byte)value);
        }

        public void Dispose()
        {
            this.isDisconnected = true;
        }

        public override string ToString()
        {
            return this.Description;
        }
    }
}
