/*
 * Network layer configuration items. Readers and writers of several items together take Lock.
 * Frames are sent padded to 8 bytes, and received frames may be padded or not.
 */
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;

namespace Torronix.ApciPlus.Handlers.Iso15765.NetworkLayer.LocalHandler
{
    internal class ServerConfiguration : IConfiguration
    {
        public ServerConfiguration()
        {
            this.WftMax = 10;
            this.Duplex = Duplex.Full;
            this.SendFormat = CanFrameFormat.ExtendedFormat;
            this.ReceiveFormat = CanFrameFormat.BaseOrExtendedFormat;
            this.SendHandling = CanFrameHandling.Padding;
            this.ReceiveHandling = CanFrameHandling.PaddedOrOptimized;
        }

        public object Lock { get; } = new object();

        public uint WftMax { get; set; }

        public Duplex Duplex { get; set; }

        public CanFrameFormat SendFormat { get; set; }

        public CanFrameFormat ReceiveFormat { get; set; }

        public CanFrameHandling SendHandling { get; set; }

        public CanFrameHandling ReceiveHandling { get; set; }
    }
}
