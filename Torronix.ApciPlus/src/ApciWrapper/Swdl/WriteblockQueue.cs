/*
 * First-in first-out store of the write messages that an image (loader, software or dataset area)
 * is cut into. The parsers go on reusing their message object after Put, so each message is
 * stored as a copy.
 */
using System.Collections.Generic;

namespace Torronix.ApciPlus.ApciWrapper.Swdl
{
    internal class WriteblockQueue
    {
        private readonly Queue<J1587SendMessage> _queue = new Queue<J1587SendMessage>();

        public void Put(J1587SendMessage message)
        {
            _queue.Enqueue(new J1587SendMessage(message));
        }

        /// <summary>
        /// Takes the oldest message; returns false, with message null, when the queue is empty.
        /// </summary>
        public bool Get(out J1587SendMessage message)
        {
            if (_queue.Count == 0)
            {
                message = null;
                return false;
            }

            message = _queue.Dequeue();
            return true;
        }

        public bool IsThereAnyData()
        {
            return _queue.Count > 0;
        }
    }
}
