using System;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    /// <summary>
    /// A request was refused access to its channel, for the reason given.
    /// </summary>
    internal class CommunicationChannelAccessRefusedException : Exception
    {
        public CommunicationChannelAccessRefusedException(ushort ta, TAType taType, string reason)
            : base(string.Format("Access to channel {0} 0x{1:X2} refused: {2}", taType, ta, reason))
        {
        }
    }
}
