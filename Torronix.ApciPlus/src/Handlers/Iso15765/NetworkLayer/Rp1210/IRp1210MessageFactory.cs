/*
 * Builds a byte message from CAN type, incoming and outgoing IDs with address bytes, and
 * flow-control settings.
 */
using Torronix.ApciPlus.Rp1210;
using Torronix.ApciPlus.Logging;

namespace Torronix.ApciPlus.Handlers.Iso15765.NetworkLayer.Rp1210
{
    interface IRp1210MessageFactory
    {
        byte[] GetSetFlowcontrolMessage(CanType canType, byte[] incommingCanId, byte incommingAe, byte[] outgoingCanId, byte outgoingAe, IFlowControlItem fc);
    }
}
