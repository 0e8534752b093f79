/*
 * Opens an SAE J1939 connection through an APCI adapter and hands it back wrapped in a
 * ConnectionCarrier. The CreateConnectionCarrier override takes the adapter's default J1939
 * settings, replaces the bus speed and channel with the values given to the constructor, connects,
 * and returns the resulting connection.
 */
using Torronix.ApciPlus.Communication;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939
{
    sealed class J1939ConnectionAdapter : ConnectionAdapter
    {
        /// <summary>
        /// Bus speed and channel are fixed at construction and applied to every connection this
        /// instance creates.
        /// </summary>
        private readonly uint speed;
        private readonly int channel;

        public J1939ConnectionAdapter(ICommunicationInterfaceAdapter communicationInterfaceAdapter, ILog log, uint speed, int channel)
            : base(communicationInterfaceAdapter, log)
        {
            this.speed = speed;
            this.channel = channel;
        }

        protected override IConnectionCarrier CreateConnectionCarrier(IAdapter apciAdapter, IAdapterSettings h)
        {
            log.Trace($"Entering", "D:\\agents\\buildagent01\\_work\\50\\s\\CSDK\\ProductCommunication\\Adapter\\Torronix.Apis.ProductCommunication.Adapter.J1939\\J1939ConnectionAdapter.cs", "CreateConnectionCarrier", 42);

            // Starting from the adapter's J1939 defaults keeps every other setting at its default;
            // only BusSpeed and Channel are overwritten.
            var apciAdapterSettings = apciAdapter.GetDefaultAdapterSettings(SaeJ1939.Protocol);
            apciAdapterSettings.BusSpeed = speed;
            apciAdapterSettings.Channel = channel;
            log.Debug($"Connect to adapter using Protocol='{SaeJ1939.Protocol}', BusSpeed='{apciAdapterSettings.BusSpeed}', Channel='{apciAdapterSettings.Channel}'.", "D:\\agents\\buildagent01\\_work\\50\\s\\CSDK\\ProductCommunication\\Adapter\\Torronix.Apis.ProductCommunication.Adapter.J1939\\J1939ConnectionAdapter.cs", "CreateConnectionCarrier", 49);
            // If Connect throws, the exception propagates and neither the success trace nor the
            // Leaving trace is written.
            var connection = apciAdapter.Connect(SaeJ1939.Protocol, apciAdapterSettings);
            log.Trace($"Successfully connected to adapter.", "D:\\agents\\buildagent01\\_work\\50\\s\\CSDK\\ProductCommunication\\Adapter\\Torronix.Apis.ProductCommunication.Adapter.J1939\\J1939ConnectionAdapter.cs",  "CreateConnectionCarrier", 51);

            log.Trace($"Leaving", "D:\\agents\\buildagent01\\_work\\50\\s\\CSDK\\ProductCommunication\\Adapter\\Torronix.Apis.ProductCommunication.Adapter.J1939\\J1939ConnectionAdapter.cs", "CreateConnectionCarrier", 53);

            return new ConnectionCarrier()
            {
                Connection = connection
            };
        }
    }
}
