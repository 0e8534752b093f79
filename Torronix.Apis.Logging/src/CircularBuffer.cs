using System.Collections.Generic;

namespace Torronix.Apis.Logging
{
    /// <summary>
    /// Keeps the last <c>capacity</c> lines in the order they were added; the oldest is dropped
    /// when a line is added to a full buffer.
    /// </summary>
    public class CircularBuffer : IBuffer
    {
        private readonly Queue<string> lines;
        private readonly int capacity;
        private readonly object lockObject = new object();

        public CircularBuffer(int capacity = 1000)
        {
            this.capacity = capacity;
            this.lines = new Queue<string>(capacity);
        }

        public void Add(string message)
        {
            lock (this.lockObject)
            {
                if (this.lines.Count == this.capacity)
                {
                    this.lines.Dequeue();
                }

                this.lines.Enqueue(message);
            }
        }

        public string[] Flush()
        {
            lock (this.lockObject)
            {
                var result = this.lines.ToArray();
                this.lines.Clear();
                return result;
            }
        }
    }
}
