/*
 * Handles a service that has no handler of its own, given by its request and positive response
 * identifiers. The request message is passed on as it is, and a positive response is handed to the
 * user with everything after its service identifier as GenericData.
 */
using System;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Handlers.ApplicationLayerBase;
using Torronix.ApciPlus.Utilities;
using Result = Torronix.ApciPlus.Communication.Iso15765.NetworkLayer.Result;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    internal class GenericService : ServiceBase<GenericService>, IGenericService
    {
        public GenericService(ICoordinator coordinator, byte serviceIdentifier, byte responseServiceIdentifier)
            : base(coordinator, serviceIdentifier, responseServiceIdentifier)
        {
        }

        public void Request(Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.GenericService.RequestParams request)
        {
            base.Request(request, null, null);
        }

        public void Request(Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.GenericService.RequestParams request, Action beforeSendingRequest)
        {
            base.Request(request, null, beforeSendingRequest);
        }

        internal override BaseConfirmParams HandlePositiveIndication(MessageType messageType, AI ai, byte[] messageData, uint length, Result result, uint timestamp)
        {
            var confirmParams = new Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.GenericService.ConfirmParams(ai, messageData[0], Communication.ApplicationLayerBase.Result.Positive, null)
            {
                GenericData = new byte[length - 1]
            };
            Array.Copy(messageData, 1, confirmParams.GenericData, 0, length - 1);
            return confirmParams;
        }
    }
}
