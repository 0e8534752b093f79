using System;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    /// <summary>
    /// A request was refused because another channel holds a reservation ahead of it.
    /// </summary>
    internal class CommunicationChannelNotFirstInLineException : Exception
    {
        public CommunicationChannelNotFirstInLineException(ushort ta, TAType taType, Exception innerException)
            : base(string.Format("Channel {0} 0x{1:X2} is not first in line for access.", taType, ta), innerException)
        {
        }
    }
}
