using Torronix.ApciPlus.Architecture.Commands.Fault;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Architecture.Extras;

namespace Torronix.ApciPlus.Architecture.Commands.Fault
{
    /// <summary>
    /// Definition of commands that relate to clearing faults
    /// </summary>
    class NamespaceDoc
    {
    }
}
