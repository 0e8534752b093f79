/*
 * Declares an empty internal class without members inside this namespace.
 */
namespace Torronix.ApciPlus.Tea2Plus.Commands.Fault
{
    internal class NamespaceDoc
    {
    }
}
