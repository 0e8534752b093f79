/*
 * Adapts the base connection adapter to the J1587 protocol: when asked for a carrier, it connects
 * the APCI adapter with J1587, overrides the receive timeout on that connection's settings, and
 * wraps the connection in a carrier.
 */
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
using Torronix.ApciPlus.Communication;

namespace Torronix.Apis.ProductCommunication.Adapter.J1587 {
    internal sealed class J1587ConnectionAdapter : ConnectionAdapter {
        private const uint J1587ConnectionTimeoutOverride = 2000;

        public J1587ConnectionAdapter(ICommunicationInterfaceAdapter communicationInterfaceAdapter, ILog log) : base(communicationInterfaceAdapter, log) {
        }

        protected override IConnectionCarrier CreateConnectionCarrier(IAdapter apciAdapter, IAdapterSettings adapterSettings) {
            apciAdapter.GetDefaultAdapterSettings(SaeJ1587.Protocol);
            IConnection connection = apciAdapter.Connect(SaeJ1587.Protocol);
            // The timeout can only be changed after Connect, because the settings object is
            // reached through the connection itself.
            ChangeConnectionTimeout(connection, J1587ConnectionTimeoutOverride);
            IConnectionCarrier connectionCarrier = new ConnectionCarrier {
                Connection = connection   
            };
            return connectionCarrier;
        }

        private static void ChangeConnectionTimeout(IConnection connection, uint connectionTimeoutOverride) {
            SaeJ1587Settings settings = connection.Settings.CommunicationSettings as SaeJ1587Settings;
            // Only ReceiveTimeout changes; the other timing settings keep the connection's values.
            settings.TimingSettings.ReceiveTimeout = connectionTimeoutOverride;
        }
    }
}
