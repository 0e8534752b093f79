using System;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    /// <summary>
    /// A server kept answering "response pending" (0x78) for longer than the allowed time.
    /// </summary>
    internal class Nrc78TimeoutException : Exception
    {
        public Nrc78TimeoutException(AI ai, ServiceIdentifier si, uint timeoutMs)
            : base(string.Format("Node 0x{0:X2} answered {1} with response pending for more than {2} ms.", ai.SA, si, timeoutMs))
        {
        }
    }
}
