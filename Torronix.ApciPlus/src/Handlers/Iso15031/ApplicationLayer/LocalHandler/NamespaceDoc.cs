/*
 * Holds no members and only declares a type in this namespace.
 */
namespace Torronix.ApciPlus.Handlers.Iso15031.ApplicationLayer.LocalHandler
{
    internal class NamespaceDoc
    {
    }
}
