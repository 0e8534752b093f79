/*
 * Declares an empty internal class with no members in this namespace.
 */
namespace Torronix.ApciPlus.Tea2Plus.Commands.NodeRequest
{
    internal class NamespaceDoc
    {
    }
}
