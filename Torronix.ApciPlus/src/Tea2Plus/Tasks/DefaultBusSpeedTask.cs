/*
 * Runs a service after which the node talks at its default bus speed again (return to the default
 * session, reset), then sets the connection to that bus speed when it runs at another one.
 */
using System;
using Torronix.ApciPlus.Architecture.Tasks;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.CommunicationBroking;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class DefaultBusSpeedTask : SequentialTaskSet
    {
        private readonly ServiceTask task;
        private readonly bool always;
        private readonly BaudrateIdentifier baudrate;

        /// <summary>
        /// With always, the bus speed is set even when the connection runs at it already.
        /// </summary>
        public DefaultBusSpeedTask(ServiceTask task, bool always, BaudrateIdentifier baudrate, int priority)
            : base(priority)
        {
            this.task = task;
            this.always = always;
            this.baudrate = baudrate;
            Add(task);
            Add(new Cliff(this, SetDefaultBusSpeed));
        }

        private void SetDefaultBusSpeed()
        {
            IConnection connection = CommunicationBroker.Instance.GetConnection(task.AppLayer);
            uint busSpeed = ToBusSpeed(baudrate);
            if (always || connection.Settings.AdapterSettings.BusSpeed != busSpeed)
            {
                connection.Settings.AdapterSettings.BusSpeed = busSpeed;
                connection.ApplySettings();
            }
        }

        private static uint ToBusSpeed(BaudrateIdentifier baudrate)
        {
            switch (baudrate)
            {
                case BaudrateIdentifier.PC9600:
                    return 9600;
                case BaudrateIdentifier.PC19200:
                    return 19200;
                case BaudrateIdentifier.PC38400:
                    return 38400;
                case BaudrateIdentifier.PC57600:
                    return 57600;
                case BaudrateIdentifier.PC115200:
                    return 115200;
                case BaudrateIdentifier.CAN125000:
                    return 125000;
                case BaudrateIdentifier.CAN250000:
                    return 250000;
                case BaudrateIdentifier.CAN500000:
                    return 500000;
                case BaudrateIdentifier.CAN1000000:
                    return 1000000;
                default:
                    throw new ArgumentOutOfRangeException(nameof(baudrate), baudrate, null);
            }
        }
    }
}
