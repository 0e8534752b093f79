using Torronix.ApciPlus.Architecture.Commands.Fault;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.ApciPlus.Architecture.Commands.Fault
{
    /// <summary>
    /// Definition of commands that relate to clearing faults
    /// </summary>
    class NamespaceDoc
    {
    }
}
