/*
 * Describes a detected ISO 15765 connection: the CAN identifier results found, the bus speed in
 * bits per second and the channel. Protocol always returns the shared Iso15765NetworkLayer
 * protocol object, and ToString renders the protocol name, speed, channel and the identifiers
 * joined with commas, e.g. speed 500000 on channel 1.
 */
using System.Collections.Generic;

using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Tools;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Architecture.Commands
{
    public class Iso15765Result : IIso15765Result
    {
        public Iso15765Result(List<ICanIdResult> canIdResults, uint speed, int channel)
        {
            CanIdResults = canIdResults;
            Speed = speed;
            Channel = channel;
        }

        public IProtocol Protocol
        {
            get
            {
                return Iso15765NetworkLayer.Protocol;
            }
        }

        public List<ICanIdResult> CanIdResults { get; private set; }

        public uint Speed { get; private set; }

        /// <summary>
        /// Unlike Speed and CanIdResults, the channel can be changed after construction.
        /// </summary>
        public int Channel { get; set; }

        public override string ToString()
        {
            return string.Format("{0} ({1} b/sec, channel {2}, Can Ids[{3}])", Protocol.Name, Speed, Channel, FormattedArray<ICanIdResult>.Format("{0}", ", ", CanIdResults.ToArray()));
        }
    }
}
