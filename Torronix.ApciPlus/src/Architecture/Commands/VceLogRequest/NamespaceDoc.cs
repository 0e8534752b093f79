/*
 * Empty internal class marked CompilerGenerated, holding no members or behavior.
 */
namespace Torronix.ApciPlus.Architecture.Commands.VceLogRequest
{
    using System.Runtime.CompilerServices;

    [CompilerGenerated]
    internal class NamespaceDoc
    {
    }
}
