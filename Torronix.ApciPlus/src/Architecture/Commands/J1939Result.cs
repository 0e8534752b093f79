/*
 * Reports a detected SAE J1939 bus with its speed in bits per second and its channel; ToString
 * gives the protocol name followed by both, e.g. speed 250000 on channel 0.
 */
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.Architecture.Commands
{
    public class J1939Result : IJ1939Result
    {
        public J1939Result(uint speed, int channel)
        {
            Speed = speed;
            Channel = channel;
        }

        public IProtocol Protocol
        {
            get
            {
                return Communication.SaeJ1939.Protocol;
            }
        }

        public uint Speed { get; private set; }

        /// <summary>
        /// Unlike Speed, the channel can be changed after construction.
        /// </summary>
        public int Channel { get; set; }

        public override string ToString()
        {
            return string.Format("{0} ({1} b/sec, channel {2})", Protocol.Name, Speed, Channel);
        }
    }
}
