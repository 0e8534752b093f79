/*
 * Session target for every node on a connection at once, using functional addressing to the
 * connection's broadcast address.
 */
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2Plus.Sessions
{
    internal class FunctionalSessionTarget : SessionTarget
    {
        public FunctionalSessionTarget(IConnection connection)
            : base(connection, TAType.Functional, ConnectionToAddress<BroadcastAddress>.Instance.Get(connection))
        {
        }
    }
}
