/*
 * What the Tea2 (J1587) commands share: the APCI service that drives the J1587 connection, and
 * the J1587 timing (retries and timeouts) of the connection's settings.
 */
using System;
using Torronix.ApciPlus.ApciWrapper;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.CommunicationBroking;

namespace Torronix.ApciPlus.Tea2
{
    internal static class CommandService
    {
        public static IApciService Get(IConnection connection, object command)
        {
            if (connection == null)
            {
                throw new InvalidOperationException($"{command.GetType().Name} has no connection.");
            }

            return CommunicationBroker.Instance.GetApciCommunication(connection);
        }

        public static ApciDef.ComProps GetComProps(IConnection connection)
        {
            var settings = connection.Settings.CommunicationSettings as SaeJ1587Settings;
            return (settings != null ? settings.TimingSettings : ApciDef.SaeJ1587Timing.Default).comProps;
        }
    }
}
