/*
 * Chooses the J1939 channel with the highest reported speed, after dropping any channels the
 * caller asks to ignore. The constructor validates the list and runs the analysis at once, so
 * Speed and Channel are already set when construction returns.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ApciPlus.Architecture.Commands;


    internal sealed class J1939ArchitectureAnalyzer
    {
        public uint Speed { get; private set; }

        public int Channel { get; private set; }

        public J1939ArchitectureAnalyzer(IReadOnlyList<IJ1939Result> results, params int[] channelsToIgnore)
        {
            if (results == null)
            {
                throw new ArgumentNullException(nameof(results));
            }
            if (!results.Any())
            {
                throw new ArgumentException("\'results\' does NOT contain any items.", nameof(results));
            }

            AnalyzeArchitecture(results, channelsToIgnore);
        }

        private void AnalyzeArchitecture(IReadOnlyList<IJ1939Result> results, params int[] channelsToIgnore)
        {
            // A null or empty ignore list leaves the results unfiltered.
            if (channelsToIgnore != null && channelsToIgnore.Any())
            {
                results = results.Where(r => !channelsToIgnore.Contains(r.Channel)).ToList();
            }

            // OrderByDescending is stable, so among equal speeds the earliest result in the list
            // wins. If every result was ignored, First throws InvalidOperationException. Example:
            // (250000, ch 1), (500000, ch 2) and (500000, ch 3) with channel 2 ignored give 500000
            // on channel 3.
            var maxSpeedResult = results.OrderByDescending(r => r.Speed).First();
            Speed = maxSpeedResult.Speed;

            Channel = maxSpeedResult.Channel;
        }
    }
}
