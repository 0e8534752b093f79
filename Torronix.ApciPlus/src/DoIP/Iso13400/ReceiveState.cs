/*
 * Pairs a receiver with one window of unread bytes in a 16,384,000-byte array. New reads are
 * appended at the free index and counted with AccountForReadBytes, and parsed bytes are dropped
 * from the front with AccountForProcessedBytes. GetReceiveBuffer keeps room free by copying the
 * unread bytes to the start of a new array when fewer than 8,192 bytes remain free.
 */
using System;

namespace Torronix.ApciPlus.DoIP.Iso13400
{
    internal class ReceiveState<ReceiverType>
    {
        private const int TotalBufferSize = 16384000;
        private const int MinimumBufferSize = 8192;

        private Buffer buffer;

        public ReceiverType Receiver { get; private set; }

        public ReceiveState(ReceiverType receiver)
        {
            Receiver = receiver;
            buffer = new Buffer(new byte[TotalBufferSize], 0, 0);
        }

        public Buffer GetReceiveBuffer()
        {
            // Move the remaining data to the start of a new buffer when there is little free space left
            if (Buffer.DataIndex > 0 && buffer.FreeLength < MinimumBufferSize)
            {
                // Example: DataIndex 16,370,000 and DataLength 10,000 leave 4,000 free bytes, so
                // the 10,000 bytes move to index 0 of a fresh array and 16,374,000 bytes become
                // free.
                byte[] newArray = new byte[TotalBufferSize];
                Array.Copy(buffer.Array, buffer.DataIndex, newArray, 0, buffer.DataLength);
                buffer = new Buffer(newArray, 0, buffer.DataLength);
            }
            return buffer;
        }

        public Buffer Buffer
        {
            get { return buffer; }
        }

        public void AccountForReadBytes(byte[] data)
        {
            int messageLength = data.Length;
            Buffer receiveBuffer = GetReceiveBuffer();
            Array.Copy(data, 0, receiveBuffer.Array, receiveBuffer.FreeIndex, messageLength);
            AccountForReadBytes(messageLength);
        }

        public void AccountForReadBytes(int count)
        {
            buffer.IncrementData(count);
        }

        public void AccountForProcessedBytes(int count)
        {
            buffer.DecrementData(count);
        }
    }
}
