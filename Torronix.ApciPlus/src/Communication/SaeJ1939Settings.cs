/*
 * Communication settings of a J1939 connection. The J1939 messages are read and written as they
 * are (RP1210 J1939 format), so there is nothing to set on the RP1210 client beyond what the
 * adapter settings set. Default is one shared instance; Clone gives an independent copy.
 */
namespace Torronix.ApciPlus.Communication
{
    public class SaeJ1939Settings : ICommunicationSettings
    {
        private static readonly SaeJ1939Settings DefaultInstance = new SaeJ1939Settings();

        public static SaeJ1939Settings Default
        {
            get { return DefaultInstance; }
        }

        public string Name
        {
            get { return "SAE J1939 (settings)"; }
        }

        public IProtocol AdapterProtocol
        {
            get { return SaeJ1939.Protocol; }
        }

        public void ApplySettings(IConnection connection)
        {
        }

        public SaeJ1939Settings Clone()
        {
            return new SaeJ1939Settings();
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
