/*
 * Empty internal class marked CompilerGenerated, holding no members or behavior.
 */
namespace Torronix.ApciPlus.Architecture.Commands.ParameterRequest
{
    using System.Runtime.CompilerServices;

    [CompilerGenerated]
    internal class NamespaceDoc
    {
    }
}
