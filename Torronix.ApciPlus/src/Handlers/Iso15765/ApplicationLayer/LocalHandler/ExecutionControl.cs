/*
 * Pause point for a thread: EnterAndWait marks the thread as inside and blocks while the gate is
 * closed, Leave marks it as outside again. The gate starts open.
 */
using System.Threading;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    internal class ExecutionControl
    {
        private readonly ManualResetEvent gate = new ManualResetEvent(true);
        private readonly ManualResetEvent inside = new ManualResetEvent(false);

        public void EnterAndWait()
        {
            this.inside.Set();
            this.gate.WaitOne();
        }

        public void Leave()
        {
            this.inside.Reset();
        }
    }
}
