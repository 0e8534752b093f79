/*
 * Fault filter matching on a Doid string and a failure type byte, with Clone.
 */
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands.Fault;


namespace Torronix.ApciPlus.Tea2Plus
{
    public interface IDoidFilter : IFaultFilter, IFilter
    {
        string Doid { get; }
        byte FailureTypeByte { get; }
        IDoidFilter Clone();
    }
}
