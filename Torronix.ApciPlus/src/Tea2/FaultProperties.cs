/*
 * The FaultProperty flags a Tea2 fault request asks for.
 */
using Torronix.ApciPlus.Architecture.Commands.Fault;

namespace Torronix.ApciPlus.Tea2
{
    public class FaultProperties : IFaultProperties
    {
        public FaultProperties(FaultProperty flags)
        {
            Flags = flags;
        }

        public FaultProperty Flags { get; }

        public bool HasFlag(FaultProperty propertyMask)
        {
            return (Flags & propertyMask) != 0;
        }
    }
}
