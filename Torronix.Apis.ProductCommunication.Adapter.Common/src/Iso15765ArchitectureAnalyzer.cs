/*
 * Picks the ISO 15765 channel to use from a list of reported results. Only results at 500000 baud
 * qualify, and among them the lowest channel number wins. The chosen result's CAN id results then
 * decide between the internal and the external bus. The constructor does all the work, so once
 * built the object only reports the fixed speed, the chosen channel and the bus.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ApciPlus.Architecture.Commands;
    using Exceptions;

    internal class Iso15765ArchitectureAnalyzer
    {
        private const uint Speed500K = 500000u;

        public CanId CanId { get; private set; }

        public uint Speed => Speed500K;

        public int Channel { get; }

        public Iso15765ArchitectureAnalyzer(List<IIso15765Result> iso15765Results)
        {
            if (iso15765Results == null)
            {
                throw new ArgumentNullException(nameof(iso15765Results));
            }

            // All on an empty list is true, so an empty list also throws here, with an empty list
            // of available speeds in the message.
            if (iso15765Results.All(result => result.Speed != Speed500K))
            {
                var availableSpeeds = string.Join(", ", iso15765Results.Select(result => result.Speed));
                throw new ArchitectureAnalyzerException($"No channel with 500k baudrate is available for communication over ISO15765. Available speeds: \"{availableSpeeds}\".");
            }

            // Example: results (500000, channel 2), (250000, channel 0) and (500000, channel 1)
            // filter down to channels 2 and 1, and the ordering makes channel 1 the choice.
            var iso15765Result = iso15765Results.Where(i => i.Speed == Speed500K).OrderBy(i => i.Channel).First();
            SetCanId(iso15765Result);
            Channel = iso15765Result.Channel;
        }

        private void SetCanId(IIso15765Result iso15765Result)
        {
            // A null CanIdResults throws ArgumentException, and because this runs before Channel
            // is assigned, construction fails with nothing set.
            if (iso15765Result.CanIdResults == null)
            {
                throw new ArgumentException("CanIdResults");
            }

            // The internal bus is preferred whenever any result reports it. In every other case,
            // including an empty CanIdResults, the external bus is used.
            CanId = iso15765Result.CanIdResults.Any(result => result.CanId == (uint)CanId.InternalBus)
                        ? CanId.InternalBus
                        : CanId.ExternalBus;
        }
    }
}
