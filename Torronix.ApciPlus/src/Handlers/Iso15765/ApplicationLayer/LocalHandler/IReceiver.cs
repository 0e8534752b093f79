/*
 * Declares four receiver callbacks keyed by message type and address info: indications with data,
 * confirmations with an optional exception, first-frame notices carrying only length, and timeouts
 * with a reason.
 */
using System;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Utilities;
using Torronix.ApciPlus.Logging;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    interface IReceiver
    {
        void Indication(MessageType messageType, AI ai, byte[] messageData, uint length, Result result, uint timestamp);
        void Confirm(MessageType messageType, AI ai, Result result, uint timestamp, Exception exception);
        void IndicationFF(MessageType messageType, AI ai, uint length, uint timestamp);
        void Timeout(TimeoutType reason, AI ai, Exception exception);
    }
}
