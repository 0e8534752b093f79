/*
 * Communication settings of a J1587/J1708 connection: the timing used for J1587 requests, the
 * J1708 mode (raw or converted) and how APCI handles a missing DSR signal. Applying the settings
 * sets the J1708 mode on the RP1210 client of the connection, and CommandSetBlockingTimeout sets
 * its blocking timeout. Default is one shared instance; Clone gives an independent copy.
 */
using Torronix.ApciPlus.ApciWrapper;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Rp1210;

namespace Torronix.ApciPlus.Communication
{
    public class SaeJ1587Settings : ICommunicationSettings
    {
        private static readonly SaeJ1587Settings DefaultInstance = new SaeJ1587Settings();

        public SaeJ1587Settings()
        {
            this.TimingSettings = new ApciDef.SaeJ1587Timing(ApciDef.SaeJ1587Timing.Default);
            this.DsrHandlingInApci = ApciDef.DsrHandling.CheckDsr;
        }

        public SaeJ1587Settings(SaeJ1587Settings other)
        {
            this.TimingSettings = new ApciDef.SaeJ1587Timing(other.TimingSettings);
            this.J1708ModeRaw = other.J1708ModeRaw;
            this.DsrHandlingInApci = other.DsrHandlingInApci;
        }

        public static SaeJ1587Settings Default
        {
            get { return DefaultInstance; }
        }

        public string Name
        {
            get { return "SAE J1587 (settings)"; }
        }

        public IProtocol AdapterProtocol
        {
            get { return SaeJ1587.Protocol; }
        }

        /// <summary>
        /// Retries and send and receive timeouts of J1587 requests.
        /// </summary>
        public ApciDef.SaeJ1587Timing TimingSettings { get; set; }

        /// <summary>
        /// True selects the raw J1708 mode, false the converted mode.
        /// </summary>
        public bool J1708ModeRaw { get; set; }

        public ApciDef.DsrHandling DsrHandlingInApci { get; set; }

        public void ApplySettings(IConnection connection)
        {
            if (!(connection.Info.Carrier is IRp1210Connection rp1210Connection))
            {
                return;
            }

            var mode = this.J1708ModeRaw ? J1708Mode.Raw : J1708Mode.Converted;
            short ret = rp1210Connection.SendCommand((short)Command.SetJ1708Mode, new byte[] { (byte)mode }, 1);
            if (ret != 0)
            {
                throw new Rp1210Exception(Rp1210Function.SendCommand, ret, rp1210Connection, connection.Adapter);
            }
        }

        /// <summary>
        /// Sets how long blocking calls on the connection's RP1210 client wait: the product of the
        /// two multipliers, in milliseconds. Returns the RP1210 return code.
        /// </summary>
        public short CommandSetBlockingTimeout(IConnection connection, byte bufferSizeMultiplier, byte timeoutMultiplier)
        {
            var rp1210Connection = (IRp1210Connection)connection.Info.Carrier;
            return rp1210Connection.SendCommand((short)Command.SetBlockingTimeout, new byte[] { bufferSizeMultiplier, timeoutMultiplier }, 2);
        }

        public SaeJ1587Settings Clone()
        {
            return new SaeJ1587Settings(this);
        }

        object ISettings.Clone()
        {
            return this.Clone();
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
