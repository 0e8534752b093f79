namespace Torronix.ApciPlus.Tea2Plus.Commands.FingerprintRequest
{
    internal class NamespaceDoc
    {
    }
}
