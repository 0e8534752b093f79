/*
 * Resolves the tester address or the broadcast address that belongs to a connection: a DoIP
 * connection (Iso13400NetworkLayer protocol) uses the DoIP addresses, every other connection the
 * CAN addresses listed in BroadcastAddresses and TesterAddresses.
 */
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.DoIP;

namespace Torronix.ApciPlus.Tea2Plus
{
    /// <summary>
    /// A kind of address that depends on the transport of the connection.
    /// </summary>
    internal interface IAddressKind
    {
        ushort Can { get; }

        ushort Doip { get; }
    }

    /// <summary>
    /// The address of the tester.
    /// </summary>
    internal sealed class TesterAddress : IAddressKind
    {
        public ushort Can => TesterAddresses.Can;

        public ushort Doip => TesterAddresses.Doip;
    }

    /// <summary>
    /// The address that reaches all nodes (functional addressing).
    /// </summary>
    internal sealed class BroadcastAddress : IAddressKind
    {
        public ushort Can => BroadcastAddresses.Can;

        public ushort Doip => BroadcastAddresses.Doip;
    }

    /// <summary>
    /// Gives the address of kind TAddress for a connection.
    /// </summary>
    internal sealed class ConnectionToAddress<TAddress> where TAddress : IAddressKind, new()
    {
        private readonly TAddress address = new TAddress();

        public static ConnectionToAddress<TAddress> Instance { get; } = new ConnectionToAddress<TAddress>();

        private ConnectionToAddress()
        {
        }

        /// <summary>
        /// The DoIP address when the connection runs ISO 13400, otherwise the CAN address.
        /// </summary>
        public ushort Get(IConnection connection)
        {
            return connection != null && connection.Protocol is Iso13400NetworkLayer ? address.Doip : address.Can;
        }
    }
}
