/*
 * Holds only an empty class that documents the namespace.
 */
namespace Torronix.ApciPlus.Architecture.Conditions
{
    internal class NamespaceDoc
    {
        // This class is used only for documentation
    }
}
