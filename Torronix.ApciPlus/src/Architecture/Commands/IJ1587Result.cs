/*
 * A J1587 bus found by a scan, described only by its protocol.
 */
using System.Runtime.InteropServices;

using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.Architecture.Commands
{
    public interface IJ1587Result
    {
        IProtocol Protocol { get; }
    }
}
