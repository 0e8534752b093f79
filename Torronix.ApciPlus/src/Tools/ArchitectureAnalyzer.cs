/*
 * Tells which command factory serves a connection, from the protocol it runs: Tea2Plus for ISO
 * 15765 (and DoIP), Tea2 for J1587.
 */
using System;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.DoIP;
using Torronix.ApciPlus.Tea2;
using Torronix.ApciPlus.Tea2Plus;

namespace Torronix.ApciPlus.Tools
{
    public static class ArchitectureAnalyzer
    {
        /// <summary>
        /// Each call builds a new factory on the given connection; a null connection throws
        /// ArgumentNullException, and any protocol not tested below throws NotSupportedException.
        /// </summary>
        public static IFactory DetectFactory(Connection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            IProtocol protocol = connection.Protocol;
            // The ISO 11898 data link layer also selects Tea2Plus, alongside the ISO 15765 and ISO
            // 13400 layers.
            if (protocol is Iso15765NetworkLayer || protocol is Iso11898DataLinkLayer || protocol is Iso13400NetworkLayer)
            {
                return new Tea2PlusFactory(connection);
            }

            if (protocol is SaeJ1587)
            {
                return new Tea2Factory(connection);
            }

            // A null protocol fails every "is" test and ends here; "?." then leaves the name empty
            // instead of throwing.
            throw new NotSupportedException($"No command factory serves a connection of protocol {protocol?.Name}.");
        }
    }
}
