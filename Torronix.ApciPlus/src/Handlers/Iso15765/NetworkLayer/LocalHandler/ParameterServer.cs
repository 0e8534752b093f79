/*
 * Supplies the flow control parameters for new multi-frame receptions: the block size and the
 * minimum separation time the receiving side asks the sender to use. Change sets them for every
 * address.
 */
using System;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Handlers.Iso15765.NetworkLayer.LocalHandler
{
    internal class ParameterServer : IDisposable
    {
        private readonly object syncObject = new object();
        private ReceptionParameters parameters = new ReceptionParameters(0, 0);

        internal class ReceptionParameters
        {
            public ReceptionParameters(byte blockSize, byte separationTimeMin)
            {
                this.BlockSize = blockSize;
                this.SeparationTimeMin = separationTimeMin;
            }

            public byte BlockSize { get; private set; }

            public byte SeparationTimeMin { get; private set; }
        }

        public ParameterServer(FrameServer frameServer)
        {
        }

        public ReceptionParameters GetParameters(AI ai)
        {
            lock (this.syncObject)
            {
                return this.parameters;
            }
        }

        public void Change(byte blockSize, byte separationTimeMin)
        {
            lock (this.syncObject)
            {
                this.parameters = new ReceptionParameters(blockSize, separationTimeMin);
            }
        }

        public void Dispose()
        {
        }
    }
}
