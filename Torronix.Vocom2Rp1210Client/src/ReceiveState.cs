/*
 * Keeps received bytes that are not yet processed in one large array, together with the receiver
 * they belong to. Buffer tracks the unprocessed window as DataIndex and DataLength. New bytes are
 * appended at FreeIndex and processed bytes are consumed from the front. When the front has been
 * consumed and free space at the end falls below 8192 bytes, GetReceiveBuffer copies the window
 * into a fresh array starting at 0.
 */
using System;

namespace Torronix.Vocom2Rp1210Client
{
   internal class ReceiveState<ReceiverType>
   {
      #region private variables
      /// <summary>
      /// 16,384,000 bytes per array, allocated when the state is created and again at each
      /// compaction.
      /// </summary>
      private const int TotalBufferSize = 16384 * 1000;
      private const int MinimumBufferSize = 8192;
      private Buffer buffer;
      #endregion

      #region public properties/methods
      public ReceiverType Receiver { private set; get; }

      public ReceiveState(ReceiverType receiver)
      {
         Receiver = receiver;
         buffer = null;
         buffer = new Buffer(new byte[TotalBufferSize], 0, 0);
      }
      public Buffer GetReceiveBuffer()
      {

         // Example: DataIndex 16,380,000 and DataLength 1,000 leave FreeLength 3,000, below 8192,
         // so the 1,000 bytes move to index 0 and FreeLength becomes 16,383,000. When DataIndex is
         // 0, no compaction happens, because nothing can be reclaimed.
         if ( this.Buffer.DataIndex > 0 && this.buffer.FreeLength < MinimumBufferSize)
         {
            byte[] newArray = new byte[TotalBufferSize];

            Array.Copy(this.buffer.Array, this.buffer.DataIndex, newArray, 0, 
               this.buffer.DataLength);

            int newDataLength = this.buffer.DataLength;

            this.buffer = null;
            this.buffer = new Buffer(newArray, 0, newDataLength);
         }

         return this.buffer;
      }

      public Buffer Buffer
      {
         get
         {
            return this.buffer;
         }
      }

      public void AccountForReadBytes(Byte[] data)
      {
         int count = data.Length;

         Buffer buff = this.GetReceiveBuffer();

         // Array.Copy throws if data is longer than FreeLength, even after compaction.
         Array.Copy(data, 0, buff.Array, buff.FreeIndex, count);

         this.AccountForReadBytes(count);
      }

      public void AccountForReadBytes(int count)
      {
         this.buffer.IncrementData(count);
      }

      public void AccountForProcessedBytes(int count)
      {
         // Consumes bytes from the front; see DecrementData for how the start index resets once
         // the window is empty.
         this.buffer.DecrementData(count);
      }

      public void ClearBuffer()
      {
         this.Buffer.Clear();
      }
      #endregion
   }

   // hides all messy bits of indexing/shifting from the user and provides a more
   // straightforward Data, Index, Length style interface
   internal class Buffer
   {
      // public methods/properites
      public Buffer(byte [] array, int dataIndex, int dataLength)
      {
         this.Array = array;
         this.DataIndex = dataIndex;
         this.DataLength = dataLength;
      }


      // the underlying storage
      public byte[] Array { get; private set; }

      // from where in the array does "data" start
      public int DataIndex { get; private set; }

      // how many bytes of "data" the array holds
      public int DataLength { get; private set; }

      // where does free space in the array start
      public int FreeIndex { get { return this.DataIndex + this.DataLength; } }

      // how much free space do we have
      public int FreeLength { get { return this.Array.Length - this.FreeIndex; } }

      public void IncrementData(int count)
      {
         this.DataLength += count;
      }

      public void DecrementData(int count)
      {
         this.DataLength -= count;
         // Counts are not checked. Decrementing by more than DataLength makes the length negative.
         this.DataIndex += count;

         // Once every byte is processed, the window returns to index 0, so free space is reclaimed
         // without any copying.
         if (this.DataLength == 0)
         {
            this.DataIndex = 0;
         }
      }

      public void Clear()
      {
         this.DataIndex = 0;
         this.DataLength = 0;
      }
      public override string ToString()
      {
         // Formats only the unprocessed window, not the whole array.
         return Torronix.ApciPlus.Utilities.FormattedArray<byte>.Format("{0:X2}", " ", this.Array, this.DataLength, this.DataIndex);
      }
   }
}
