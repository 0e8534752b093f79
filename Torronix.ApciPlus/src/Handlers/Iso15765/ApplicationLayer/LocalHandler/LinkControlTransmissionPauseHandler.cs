/*
 * Keeps the pause that ECUs need after a link control baud rate transition. Before every send the
 * request handler calls CheckForTransitionBaudrateAndConfirmation with the link control type of the
 * request: the send first waits until a pause started earlier has passed, and a transition request
 * is remembered. At every confirm the handler calls ConfirmTransitionBaudrateIfNeeded, which starts
 * the pause when the remembered transition request has been sent. The pause length is asked for
 * each time, so a change takes effect at once.
 */
using System;
using System.Threading;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    internal class LinkControlTransmissionPauseHandler
    {
        private readonly TorronixCoordinator.GetLinkControlTransmissionPauseMsDelegate getPauseMs;
        private readonly object syncObject = new object();
        private bool isTransitionRequested;
        private DateTime pauseEnd = DateTime.MinValue;

        public LinkControlTransmissionPauseHandler(TorronixCoordinator.GetLinkControlTransmissionPauseMsDelegate getPauseMs)
        {
            this.getPauseMs = getPauseMs;
        }

        public void CheckForTransitionBaudrateAndConfirmation(LinkControlType? type)
        {
            TimeSpan wait;
            lock (this.syncObject)
            {
                wait = this.pauseEnd - DateTime.Now;
                if (type == LinkControlType.transitionBaudrate)
                {
                    this.isTransitionRequested = true;
                }
            }

            if (wait > TimeSpan.Zero)
            {
                Thread.Sleep(wait);
            }
        }

        public void ConfirmTransitionBaudrateIfNeeded()
        {
            lock (this.syncObject)
            {
                if (this.isTransitionRequested)
                {
                    this.isTransitionRequested = false;
                    this.pauseEnd = DateTime.Now.AddMilliseconds(this.getPauseMs());
                }
            }
        }
    }
}
