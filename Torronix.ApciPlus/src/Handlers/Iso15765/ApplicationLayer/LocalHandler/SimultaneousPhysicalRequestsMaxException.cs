using System;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    /// <summary>
    /// A physical request was refused because the most physical requests allowed at the same time
    /// are already running.
    /// </summary>
    internal class SimultaneousPhysicalRequestsMaxException : Exception
    {
        public SimultaneousPhysicalRequestsMaxException(ushort ta, ushort simultaneousPhysicalRequestsMax)
            : base(string.Format("Request to 0x{0:X2} refused: {1} physical requests are already running.", ta, simultaneousPhysicalRequestsMax))
        {
        }
    }
}
