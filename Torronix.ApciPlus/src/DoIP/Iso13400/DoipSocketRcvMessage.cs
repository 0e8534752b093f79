/*
 * Wraps the bytes that a socket read has just written at the receive buffer's free index, before
 * they are counted as read.
 */
using System.Net.Sockets;

namespace Torronix.ApciPlus.DoIP.Iso13400
{
    internal class DoipSocketRcvMessage : DoipRcvMessageBase
    {
        public DoipSocketRcvMessage(ReceiveState<Socket> receiveState, int length)
            : base(receiveState.Buffer.Array, receiveState.Buffer.FreeIndex, length)
        {
        }
    }
}
