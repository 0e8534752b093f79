/*
 * Network layer statistics: the average time, in milliseconds, from a received frame to the flow
 * control sent for it (N_Br), and between two consecutive frames sent (N_Cs), since the last Reset.
 */
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;

namespace Torronix.ApciPlus.Handlers.Iso15765.NetworkLayer.LocalHandler
{
    internal class ServerStatistics : IStatistics
    {
        private readonly object syncObject = new object();
        private long brTotal;
        private long brCount;
        private long csTotal;
        private long csCount;

        public uint BrAverage
        {
            get
            {
                lock (this.syncObject)
                {
                    return this.brCount == 0 ? 0 : (uint)(this.brTotal / this.brCount);
                }
            }
        }

        public uint CsAverage
        {
            get
            {
                lock (this.syncObject)
                {
                    return this.csCount == 0 ? 0 : (uint)(this.csTotal / this.csCount);
                }
            }
        }

        public void Reset()
        {
            lock (this.syncObject)
            {
                this.brTotal = this.brCount = this.csTotal = this.csCount = 0;
            }
        }

        internal void AddBr(long milliseconds)
        {
            lock (this.syncObject)
            {
                this.brTotal += milliseconds;
                this.brCount++;
            }
        }

        internal void AddCs(long milliseconds)
        {
            lock (this.syncObject)
            {
                this.csTotal += milliseconds;
                this.csCount++;
            }
        }
    }
}
