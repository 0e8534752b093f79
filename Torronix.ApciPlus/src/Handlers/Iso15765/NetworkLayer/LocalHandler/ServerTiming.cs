/*
 * Network layer timing items in milliseconds, with the ISO 15765-2 default of 1000 ms for the
 * N_As, N_Ar, N_Bs and N_Cr timeouts. The N_Br and N_Cs targets are 0, so flow control and
 * consecutive frames go out as soon as they may. Readers and writers of several items together
 * take Lock.
 */
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;

namespace Torronix.ApciPlus.Handlers.Iso15765.NetworkLayer.LocalHandler
{
    internal class ServerTiming : ITiming
    {
        public ServerTiming()
        {
            this.AsTimeout = 1000;
            this.ArTimeout = 1000;
            this.BsTimeout = 1000;
            this.CrTimeout = 1000;
        }

        public object Lock { get; } = new object();

        public uint AsTimeout { get; set; }

        public uint ArTimeout { get; set; }

        public uint BsTimeout { get; set; }

        public uint CrTimeout { get; set; }

        public uint BrTarget { get; set; }

        public uint CsTarget { get; set; }
    }
}
