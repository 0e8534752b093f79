/*
 * Handles the routine control service (0x31): start, stop and result requests of routines. The requests go through ServiceBase, and a positive response is parsed by the
 * service's ConfirmParams.
 */
using System;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Handlers.ApplicationLayerBase;
using Torronix.ApciPlus.Utilities;
using Result = Torronix.ApciPlus.Communication.Iso15765.NetworkLayer.Result;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    /// <summary>
    /// Binds routine control to ServiceBase with request identifier 0x31 and positive response
    /// identifier 0x71, which is 0x31 + 0x40.
    /// </summary>
    internal class RoutineControl : ServiceBase<RoutineControl>, IRoutineControl
    {
        public RoutineControl(ICoordinator coordinator)
            : base(coordinator, 0x31, 0x71)
        {
        }

        /// <summary>
        /// Default overload: no timing parameters and no callback before sending.
        /// </summary>
        public void Request(Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.RoutineControl.RequestParams request)
        {
            base.Request(request, null, null);
        }

        /// <summary>
        /// Same as the default overload, but hands the callback to the base request.
        /// </summary>
        public void Request(Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.RoutineControl.RequestParams request, Action beforeSendingRequest)
        {
            base.Request(request, null, beforeSendingRequest);
        }

        /// <summary>
        /// Only overload that passes caller timing parameters on; the base takes the timing
        /// parameters second and the callback third, the reverse of this signature.
        /// </summary>
        public void Request(Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.RoutineControl.RequestParams request, Action beforeSendingRequest, TimingParameters timingParameters)
        {
            base.Request(request, timingParameters, beforeSendingRequest);
        }

        internal override BaseConfirmParams HandlePositiveIndication(MessageType messageType, AI ai, byte[] messageData, uint length, Result result, uint timestamp)
        {
            // Hands the whole response, including its first byte, to ConfirmParams with the length
            // cast to int; splitting it into fields is left to that class.
            return new Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.RoutineControl.ConfirmParams(ai, messageData, (int)length);
        }
    }
}
