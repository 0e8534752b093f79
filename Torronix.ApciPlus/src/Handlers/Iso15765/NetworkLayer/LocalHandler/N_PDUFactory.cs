/*
 * Turns a received CAN frame into the network layer frame it carries. The frame type is the high
 * nibble of the PCI byte, which follows the address extension byte when the addressing uses one.
 * Frames that the address converter cannot map, with an unknown type, or that are not valid give
 * null.
 */
using Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Handlers.Iso15765.NetworkLayer.LocalHandler
{
    internal static class N_PDUFactory
    {
        public static N_PDU Create(Identifier identifier, byte dlc, byte[] data, uint timeStamp, IIso15765AddressConverter converter)
        {
            AI ai;
            if (!converter.TryGetAIFromCanId(identifier, data, out ai))
            {
                return null;
            }

            int arbitrationOffset = ai.IsExtensionUsed ? 1 : 0;
            if (data.Length <= arbitrationOffset)
            {
                return null;
            }

            N_PDU pdu;
            switch ((N_PCItype)(data[arbitrationOffset] >> 4))
            {
                case N_PCItype.SingleFrame:
                    pdu = new SingleFrame(identifier, dlc, data, timeStamp, converter);
                    break;
                case N_PCItype.FirstFrame:
                    pdu = new FirstFrame(identifier, dlc, data, timeStamp, converter);
                    break;
                case N_PCItype.ConsecutiveFrame:
                    pdu = new ConsecutiveFrame(identifier, dlc, data, timeStamp, converter);
                    break;
                case N_PCItype.FlowControl:
                    pdu = new FlowControlFrame(identifier, dlc, data, timeStamp, converter);
                    break;
                default:
                    return null;
            }

            return pdu.State == N_PDU.PduState.NotValid ? null : pdu;
        }
    }
}
