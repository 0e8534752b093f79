/*
 * In-memory stream shared by a writer and a reader on different threads. Writes append at the end,
 * reads take bytes from the front, and Length is the number of bytes not read yet. Disposing it
 * (as a StreamReader does) leaves the buffer open, so the writer can go on after each read.
 */
using System;
using System.IO;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.ApciLogging
{
    public class ThreadSafeMemoryStream : Stream
    {
        private readonly object lockObject = new object();
        private readonly MemoryStream buffer = new MemoryStream();
        private long readPosition;

        public override bool CanRead => true;

        public override bool CanSeek => false;

        public override bool CanWrite => true;

        /// <summary>
        /// The number of bytes written and not read yet.
        /// </summary>
        public override long Length
        {
            get
            {
                lock (lockObject)
                {
                    return buffer.Length - readPosition;
                }
            }
        }

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override int Read(byte[] data, int offset, int count)
        {
            lock (lockObject)
            {
                buffer.Position = readPosition;
                var read = buffer.Read(data, offset, count);
                readPosition += read;

                // Once everything is read the buffer starts over, so it does not grow for ever.
                if (readPosition == buffer.Length)
                {
                    buffer.SetLength(0);
                    readPosition = 0;
                }

                return read;
            }
        }

        public override void Write(byte[] data, int offset, int count)
        {
            lock (lockObject)
            {
                buffer.Position = buffer.Length;
                buffer.Write(data, offset, count);
            }
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            // The buffer outlives every reader and writer that wraps this stream.
        }
    }
}
