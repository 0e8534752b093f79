/*
 * Lists DoIP connection statuses by position and counts them. The IPAddress indexer returns a bool
 * for one address, not a status.
 */
namespace Torronix.ApciPlus.DoIP
{
    using System.Collections.Generic;
    using Torronix.ApciPlus.Communication;

    internal interface IDoipHardwareStatus : IEnumerable<IDoipConnectionStatus>, Communication.IHardwareStatus
    {
        int Count { get; }
        IDoipConnectionStatus this[int index] { get; }
        bool this[System.Net.IPAddress ip] { get; }
    }
}
