/*
 * Automatic session handling of a coordinator. A diagnostic session control request to the
 * extended diagnostic session starts a session handler for its target: for a physical request when
 * the positive response arrives, or at once when no response is expected; for a functional request
 * at once. A request for another session, or an ECU reset, stops the handler of its target. Every
 * request sent and every response received restarts the handler of its target, so tester present
 * only goes out while the target is otherwise silent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    internal class SessionHandling : IDisposable
    {
        private readonly ISessionRequestHandlerProvider provider;
        private readonly object syncObject = new object();
        private readonly Dictionary<ushort, PhysicalSessionHandler> physicalHandlers = new Dictionary<ushort, PhysicalSessionHandler>();
        private FunctionalSessionHandler functional;

        public SessionHandling(ISessionRequestHandlerProvider provider)
        {
            this.provider = provider;
        }

        public FunctionalSessionHandler Functional
        {
            get
            {
                lock (this.syncObject)
                {
                    return this.functional;
                }
            }
        }

        public PhysicalSessionHandler GetPhysical(ushort targetAddress)
        {
            lock (this.syncObject)
            {
                PhysicalSessionHandler handler;
                return this.physicalHandlers.TryGetValue(targetAddress, out handler) ? handler : null;
            }
        }

        /// <summary>
        /// The running session handler for the target of the addressing, or null.
        /// </summary>
        public SessionControl GetActiveSessionHandling(AI ai)
        {
            SessionControl handler = ai.TAType == TAType.Functional ? (SessionControl)this.Functional : this.GetPhysical(ai.TA);
            return handler != null && handler.IsActive ? handler : null;
        }

        /// <summary>
        /// A response from a target: its session is alive.
        /// </summary>
        public void Indication(MessageType messageType, AI ai, Result result)
        {
            if (result == Result.Ok)
            {
                this.GetPhysical(ai.SA)?.Restart();
            }
        }

        /// <summary>
        /// A request has gone out: the target's session timer starts anew.
        /// </summary>
        public void RequestConfirm(MessageType messageType, AI ai, Result result)
        {
            if (result == Result.Ok)
            {
                this.GetActiveSessionHandling(ai)?.Restart();
            }
        }

        public void DiagnosticSessionControlConfirm(MessageType messageType, AI ai, SessionType sessionType, bool suppressPositiveAnswer)
        {
            if (sessionType != SessionType.ExtendedDiagnosticSession)
            {
                this.Stop(ai.TA, ai.TAType);
            }
            else if (ai.TAType == TAType.Functional || suppressPositiveAnswer)
            {
                this.Start(ai.TA, ai, ai.SA);
            }
        }

        public void DiagnosticSessionControlIndicationFromPhysicalRequest(MessageType messageType, AI ai, SessionType sessionType, bool suppressPositiveAnswer)
        {
            // The response comes from the target, so the target is the source of the addressing.
            if (sessionType == SessionType.ExtendedDiagnosticSession)
            {
                this.Start(ai.SA, ai.Swap(), ai.TA);
            }
        }

        public void EcuResetConfirm(MessageType messageType, AI ai)
        {
            this.Stop(ai.TA, ai.TAType);
        }

        private void Start(ushort targetAddress, AI requestAi, ushort testerAddress)
        {
            var target = requestAi.IsExtensionUsed
                ? new SessionTarget(targetAddress, requestAi.AEbyte, true, requestAi.TAType)
                : new SessionTarget(targetAddress, requestAi.TAType);

            SessionControl handler;
            lock (this.syncObject)
            {
                if (requestAi.TAType == TAType.Functional)
                {
                    this.functional?.Dispose();
                    this.functional = new FunctionalSessionHandler(this.provider, target, testerAddress);
                    handler = this.functional;
                }
                else
                {
                    PhysicalSessionHandler old;
                    if (this.physicalHandlers.TryGetValue(targetAddress, out old))
                    {
                        old.Dispose();
                    }

                    var physical = new PhysicalSessionHandler(this.provider, target, testerAddress);
                    this.physicalHandlers[targetAddress] = physical;
                    handler = physical;
                }
            }

            handler.Start();
        }

        private void Stop(ushort targetAddress, TAType taType)
        {
            SessionControl handler = taType == TAType.Functional ? (SessionControl)this.Functional : this.GetPhysical(targetAddress);
            handler?.Stop();
        }

        public void Dispose()
        {
            List<SessionControl> handlers;
            lock (this.syncObject)
            {
                handlers = this.physicalHandlers.Values.Cast<SessionControl>().ToList();
                if (this.functional != null)
                {
                    handlers.Add(this.functional);
                }

                this.physicalHandlers.Clear();
                this.functional = null;
            }

            foreach (var handler in handlers)
            {
                handler.Dispose();
            }
        }
    }
}
