/*
 * Keeps the arguments of one network layer confirm, so they can be reported later.
 */
using System;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    /// <summary>
    /// Its properties have private setters that only the constructor assigns, so a confirm does not
    /// change once built.
    /// </summary>
    internal class MessageConfirm
    {
        /// <summary>
        /// Arguments are stored as passed, with no checks, so Exception may be null and Ai is kept
        /// as given.
        /// </summary>
        public MessageConfirm(MessageType messageType, AI ai, Result result, uint timestamp, Exception exception)
        {
            this.MessageType = messageType;
            this.Ai = ai;
            this.Result = result;
            this.Timestamp = timestamp;
            this.Exception = exception;
        }

        public MessageType MessageType { get; private set; }

        public AI Ai { get; private set; }

        public Result Result { get; private set; }

        public uint Timestamp { get; private set; }

        public Exception Exception { get; private set; }
    }
}
