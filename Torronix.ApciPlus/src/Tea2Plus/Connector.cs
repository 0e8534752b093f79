/*
 * Sets up an ISO 15765 connection for the Tea2Plus bus it is on: the CAN identifier mask of the
 * external or internal bus replaces the base of the diagnostic identifiers (0x18DA for the
 * external bus, 0x1F40 for the internal one; the functional bit and the two address bytes stay as
 * in normal fixed addressing), and the changed settings are applied to the connection.
 */
using System;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.CommunicationBroking;

namespace Torronix.ApciPlus.Tea2Plus
{
    public static class Connector
    {
        public static void SetTorronixCanIdMask(TorronixCanIdMask canIdMask, IConnection connection)
        {
            IIso15765NetworkLayerSettings settings = CommunicationBroker.Instance.GetNetworkLayerSettings(connection);
            if (settings == null)
            {
                throw new ArgumentException($"Connection {connection} has no ISO 15765 settings.", nameof(connection));
            }

            var converter = settings.AddressConverter is Iso15765AddressConverter current
                                ? new Iso15765AddressConverter(current)
                                : new Iso15765AddressConverter();
            converter.DiagnosticMessageAddressFormat = new Iso15765NormalExtendedAddressFormat(new Identifier((uint)canIdMask, true));
            settings.AddressConverter = converter;
            connection.ApplySettings();
        }
    }
}
