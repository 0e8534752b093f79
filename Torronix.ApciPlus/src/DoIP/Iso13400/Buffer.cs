/*
 * Tracks which slice of a byte array holds unprocessed data: DataIndex up to FreeIndex holds data,
 * and FreeIndex up to the end of the array is free. Data is added at the end and removed from the
 * front.
 */
namespace Torronix.ApciPlus.DoIP.Iso13400
{
    internal class Buffer
    {
        public Buffer(byte[] array, int dataIndex, int dataLength)
        {
            Array = array;
            DataIndex = dataIndex;
            DataLength = dataLength;
        }

        public byte[] Array { get; private set; }

        public int DataIndex { get; private set; }

        public int DataLength { get; private set; }

        public int FreeIndex
        {
            get { return DataIndex + DataLength; }
        }

        public int FreeLength
        {
            get { return Array.Length - FreeIndex; }
        }

        public void IncrementData(int count)
        {
            DataLength += count;
        }

        public void DecrementData(int count)
        {
            DataLength -= count;
            DataIndex += count;
            // Once everything has been processed the window jumps back to index 0, so the whole
            // array is free again without copying; for example, index 100 with length 50, minus
            // 50, gives index 0.
            if (DataLength == 0)
            {
                DataIndex = 0;
            }
        }
    }
}
