using System;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    /// <summary>
    /// A request was refused because its channel is still busy with an earlier request.
    /// </summary>
    internal class CommunicationChannelBusyException : Exception
    {
        public CommunicationChannelBusyException(ushort ta, TAType taType)
            : base(string.Format("Channel {0} 0x{1:X2} is busy.", taType, ta))
        {
        }
    }
}
