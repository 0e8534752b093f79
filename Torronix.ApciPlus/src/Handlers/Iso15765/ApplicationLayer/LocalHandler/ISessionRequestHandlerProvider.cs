/*
 * Lends a session request handler through ReserveSessionRequestHandler; a handler obtained that
 * way is handed back through FreeSessionRequestHandler. The provider also gives the timing for an
 * addressed session and is told when a target leaves extended session.
 */
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    internal interface ISessionRequestHandlerProvider
    {
        RequestHandler ReserveSessionRequestHandler(MessageRequest request, IReceiver receiver);
        void FreeSessionRequestHandler(RequestHandler handler);

        /// <summary>
        /// Get the current timing function, for the current session type.
        /// ISO15765-3 Session is required to know this.
        /// </summary>
        TimingParameters GetTiming(Torronix.ApciPlus.Utilities.AI ai);

        /// <summary>
        /// Session leaves extended session.
        /// </summary>
        /// <param name="target"></param>
        void LeavingExtendedSession(SessionTarget target);
    }
}
