/*
 * Adapter settings of an RP1210 adapter. They give the adapter part of the connect string (bus
 * speed and channel) and, when applied to a connection, open the message filters and set the echo
 * of transmitted messages on the RP1210 client. CurrentBusSpeed records the bus speed of the last
 * successful connect.
 */
using System.Collections.Generic;
using System.Globalization;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Rp1210;

namespace Torronix.ApciPlus.GenericRp1210
{
    public abstract class Rp1210AdapterSettingsBase : IAdapterSettings
    {
        protected Rp1210AdapterSettingsBase(uint busSpeed)
        {
            this.BusSpeed = busSpeed;
        }

        protected Rp1210AdapterSettingsBase(Rp1210AdapterSettingsBase other)
        {
            this.BusSpeed = other.BusSpeed;
            this.CurrentBusSpeed = other.CurrentBusSpeed;
            this.ForceEolOff = other.ForceEolOff;
            this.Channel = other.Channel;
            this.SetAllFiltersToPass = other.SetAllFiltersToPass;
            this.EchoOn = other.EchoOn;
        }

        public virtual string Name
        {
            get { return "RP1210 adapter settings"; }
        }

        public uint BusSpeed { get; set; }

        /// <summary>
        /// Bus speed of the last successful connect with these settings; 0 before that.
        /// </summary>
        public uint CurrentBusSpeed { get; internal set; }

        public bool ForceEolOff { get; set; }

        public int? Channel { get; set; }

        /// <summary>
        /// When set, ApplySettings sets all message filters of the client to pass.
        /// </summary>
        public bool SetAllFiltersToPass { get; set; }

        /// <summary>
        /// ApplySettings turns the echo of transmitted messages on or off according to this flag.
        /// </summary>
        public bool EchoOn { get; set; }

        public abstract IAdapterSettings Clone();

        object ISettings.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// Sends the filter and echo commands to the RP1210 client of the connection; a command
        /// that fails throws an Rp1210Exception.
        /// </summary>
        public virtual void ApplySettings(IConnection connection)
        {
            if (!(connection.Info.Carrier is IRp1210Connection rp1210Connection))
            {
                return;
            }

            short ret;
            if (this.SetAllFiltersToPass)
            {
                ret = rp1210Connection.SendCommand((short)Command.SetAllFilterStatesToPass, new byte[0], 0);
                if (ret != 0)
                {
                    throw new Rp1210Exception(Rp1210Function.SendCommand, ret, rp1210Connection, connection.Adapter);
                }
            }

            ret = rp1210Connection.SendCommand((short)Command.EchoTransmittedMessages, new byte[] { (byte)(this.EchoOn ? EchoMode.On : EchoMode.Off) }, 1);
            if (ret != 0)
            {
                throw new Rp1210Exception(Rp1210Function.SendCommand, ret, rp1210Connection, connection.Adapter);
            }
        }

        /// <summary>
        /// Adapter part of the connect string: the bus speed, in kbit/s for the CAN based
        /// protocols and in bit/s for J1708, and the channel when one is set.
        /// </summary>
        internal virtual List<Rp1210ConnectParameter> GetRp1210ConnectParameters(IProtocol protocol)
        {
            var parameters = new List<Rp1210ConnectParameter>();
            if (protocol is SaeJ1587)
            {
                parameters.Add(new Rp1210ConnectParameter("Baud", this.BusSpeed.ToString(CultureInfo.InvariantCulture)));
            }
            else if (protocol is Iso15765NetworkLayer || protocol is Iso11898DataLinkLayer || protocol is SaeJ1939 || protocol is Io)
            {
                parameters.Add(new Rp1210ConnectParameter("Baud", (this.BusSpeed / 1000).ToString(CultureInfo.InvariantCulture)));
            }

            if (this.Channel.HasValue)
            {
                parameters.Add(new Rp1210ConnectParameter("Channel", this.Channel.Value.ToString(CultureInfo.InvariantCulture)));
            }

            return parameters;
        }

        public override string ToString()
        {
            return string.Format("{0}: BusSpeed={1}, Channel={2}", this.Name, this.BusSpeed, this.Channel);
        }
    }
}
