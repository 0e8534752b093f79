/*
 * Adjusts a VocomIIV3 dongle's defaults for SAE J1939 only. For that protocol it returns
 * J1939Settings.Default as communication settings, and as adapter settings a
 * Vocom2Rp1210ClienAdapterSettings built from the same IP address and SSL flag. Every other
 * protocol gets the base defaults.
 */
using Torronix.ApciPlus.Communication;
using Torronix.Vocom2Rp1210Client;

namespace Torronix.Apis.ProductCommunication.Adapter.Common
{
    internal class CsdkVocom2Dongle : VocomIIV3
    {
        private readonly Vocom2Rp1210ClienAdapterSettings defaultSettingsCan;

        public CsdkVocom2Dongle(string name, string description, string ipAddress, bool useSSL) : base(name, description, ipAddress, useSSL)
        {
            // Built once, so every J1939 request returns this same instance.
            defaultSettingsCan = new Vocom2Rp1210ClienAdapterSettings(ipAddress, 500000u, false, useSSL);
        }

        public override ICommunicationSettings GetDefaultCommunicationSettings(IProtocol protocol)
        {
            return protocol is SaeJ1939 ? J1939Settings.Default : base.GetDefaultCommunicationSettings(protocol);
        }

        public override IAdapterSettings GetDefaultAdapterSettings(IProtocol protocol)
        {
            return protocol is SaeJ1939 ? defaultSettingsCan : base.GetDefaultAdapterSettings(protocol);
        }
    }
}
