/*
 * Keeps one target in its non-default diagnostic session by sending tester present (0x3E with the
 * positive response suppressed) every TesterPresentIntervalMs while no other traffic to the target
 * is seen. Restart puts the next tester present a full interval away; Stop ends the handling. The
 * tester present goes out through the request handler that the coordinator lends for session
 * handling, and that handler is handed back when the request has ended.
 */
using System;
using System.Threading;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    /// <summary>
    /// Shared logic of the functional and physical session handlers; each instance is also the
    /// receiver given with its reserved request, so its Indication, Confirm and Timeout end the
    /// tester present in flight.
    /// </summary>
    internal abstract class SessionControl : IReceiver, IDisposable
    {
        private static readonly DoubleLog log = new DoubleLog(typeof(SessionControl));

        /// <summary>
        /// Below the 5000 ms a server keeps a non-default session without any request (S3Server).
        /// </summary>
        internal const int TesterPresentIntervalMs = 2000;

        private const byte TesterPresentServiceIdentifier = 0x3E;

        private readonly ISessionRequestHandlerProvider provider;
        private readonly MessageType messageType;
        private readonly object syncObject = new object();
        private readonly Timer timer;
        /// <summary>
        /// The request handler reserved for the tester present in flight, or null; while it is set,
        /// the timer callback skips its round.
        /// </summary>
        private RequestHandler handler;
        private bool isActive;

        protected SessionControl(ISessionRequestHandlerProvider provider, SessionTarget target, ushort testerAddress)
        {
            this.provider = provider;
            this.Target = target;
            this.messageType = target.IsRemoteDiagnostics ? MessageType.RemoteDiagnostics : MessageType.Diagnostics;
            this.Ai = target.IsRemoteDiagnostics
                ? new AI(testerAddress, target.TargetAddress, target.TargetType, target.RemoteAddress)
                : new AI(testerAddress, target.TargetAddress, target.TargetType);
            // Due time and period are Infinite, so the timer stays silent until Start arms it.
            this.timer = new Timer(this.SendTesterPresent, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
        }

        public SessionTarget Target { get; private set; }

        /// <summary>
        /// Addressing of the tester present requests.
        /// </summary>
        public AI Ai { get; private set; }

        public bool IsActive
        {
            get
            {
                lock (this.syncObject)
                {
                    return this.isActive;
                }
            }
        }

        /// <summary>
        /// Arms due time and period at TesterPresentIntervalMs: the first tester present 2000 ms
        /// after Start, then every 2000 ms. A second Start just arms it again.
        /// </summary>
        public void Start()
        {
            lock (this.syncObject)
            {
                this.isActive = true;
                this.timer.Change(TesterPresentIntervalMs, TesterPresentIntervalMs);
            }

            log.Private.State("Session handling started for {0}.", this.Target);
        }

        /// <summary>
        /// Moving the due time back to a full 2000 ms means tester present fires only after 2000 ms
        /// without a restart; when inactive nothing happens, so stopped handling is not revived.
        /// </summary>
        public void Restart()
        {
            lock (this.syncObject)
            {
                if (this.isActive)
                {
                    this.timer.Change(TesterPresentIntervalMs, TesterPresentIntervalMs);
                }
            }
        }

        /// <summary>
        /// Returns early when already stopped, so a repeat call neither logs nor touches the timer;
        /// a callback not yet past its check finds isActive false and returns.
        /// </summary>
        public void Stop()
        {
            lock (this.syncObject)
            {
                if (!this.isActive)
                {
                    return;
                }

                this.isActive = false;
                this.timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            }

            log.Private.State("Session handling stopped for {0}.", this.Target);
        }

        private void SendTesterPresent(object state)
        {
            lock (this.syncObject)
            {
                // One tester present at a time; a busy channel skips this round.
                if (!this.isActive || this.handler != null)
                {
                    return;
                }
            }

            // Two bytes: the service identifier followed by sub-function 0x00; timing comes from
            // the provider for this addressing.
            var request = new MessageRequest(this.messageType, this.Ai, new byte[] { TesterPresentServiceIdentifier, 0x00 }, 2, true, this.provider.GetTiming(this.Ai));
            RequestHandler reserved;
            // A failed reservation is logged and only this round is lost; the next timer tick
            // tries again.
            try
            {
                reserved = this.provider.ReserveSessionRequestHandler(request, this);
            }
            catch (Exception e)
            {
                log.Private.Warn(e);
                return;
            }

            // Null means no handler could be lent now; the round is skipped the same way.
            if (reserved == null)
            {
                return;
            }

            // Stored before StartRequest so a callback that arrives while the request starts finds
            // the handler and frees it.
            lock (this.syncObject)
            {
                this.handler = reserved;
            }

            // A request that does not start hands the handler back at once, leaving handler null
            // so the next tick can send.
            if (!reserved.StartRequest())
            {
                this.Free();
            }
        }

        /// <summary>
        /// Takes and clears the handler under the lock but returns it outside it; a second call,
        /// such as Timeout after a failed Confirm, finds null and frees nothing.
        /// </summary>
        private void Free()
        {
            RequestHandler done;
            lock (this.syncObject)
            {
                done = this.handler;
                this.handler = null;
            }

            if (done != null)
            {
                this.provider.FreeSessionRequestHandler(done);
            }
        }

        public void Indication(MessageType messageType, AI ai, byte[] messageData, uint length, Result result, uint timestamp)
        {
            this.Free();
        }

        /// <summary>
        /// Ok only means the request went out; the handler stays reserved until Indication or
        /// Timeout.
        /// </summary>
        public void Confirm(MessageType messageType, AI ai, Result result, uint timestamp, Exception exception)
        {
            if (result != Result.Ok)
            {
                log.Private.Warn(string.Format("Tester present to {0} not sent: {1}", this.Target, result));
                this.Free();
            }
        }

        /// <summary>
        /// Nothing is freed on a first frame; that waits for Indication or Timeout.
        /// </summary>
        public void IndicationFF(MessageType messageType, AI ai, uint length, uint timestamp)
        {
        }

        public void Timeout(TimeoutType reason, AI ai, Exception exception)
        {
            this.Free();
        }

        /// <summary>
        /// Stop runs first so isActive is false before the timer goes away.
        /// </summary>
        public void Dispose()
        {
            this.Stop();
            this.timer.Dispose();
        }

        public override string ToString()
        {
            return string.Format("Session handling {0}", this.Target);
        }
    }
}
