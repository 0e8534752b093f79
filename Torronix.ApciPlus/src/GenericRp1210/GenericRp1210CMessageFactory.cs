/*
 * Builds the data of the RP1210C "Set ISO15765 Flow Control" command for one pair of CAN
 * identifiers: the CAN type, the incoming identifier (4 bytes, most significant first) with its
 * address extension when the type uses one, the outgoing identifier likewise, then the block size,
 * the minimum separation time and the two-byte transmit separation time, where 0xFFFF tells the
 * adapter to use the separation time given by the other side.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Handlers.Iso15765.NetworkLayer.Rp1210;
using Torronix.ApciPlus.Rp1210;

namespace Torronix.ApciPlus.GenericRp1210
{
    internal class GenericRp1210CMessageFactory : IRp1210MessageFactory
    {
        public byte[] GetSetFlowcontrolMessage(CanType canType, byte[] incommingCanId, byte incommingAe, byte[] outgoingCanId, byte outgoingAe, IFlowControlItem fc)
        {
            bool usesExtension = canType == CanType.StandardCanIso15765Extended || canType == CanType.ExtendedCanIso15765Extended;

            var message = new List<byte>();
            message.Add((byte)canType);
            AddCanId(message, incommingCanId);
            if (usesExtension)
            {
                message.Add(incommingAe);
            }

            AddCanId(message, outgoingCanId);
            if (usesExtension)
            {
                message.Add(outgoingAe);
            }

            message.Add(fc.BlockSize);
            message.Add(fc.SeparationTimeMin);
            message.Add(0xFF);
            message.Add(0xFF);
            return message.ToArray();
        }

        /// <summary>
        /// The identifier always takes four bytes; a shorter array is right aligned.
        /// </summary>
        private static void AddCanId(List<byte> message, byte[] canId)
        {
            for (int i = canId.Length; i < 4; i++)
            {
                message.Add(0);
            }

            for (int i = canId.Length > 4 ? canId.Length - 4 : 0; i < canId.Length; i++)
            {
                message.Add(canId[i]);
            }
        }
    }
}
