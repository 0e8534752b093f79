namespace Torronix.ApciPlus.Communication.Iso15765.NetworkLayer
{
    /// <summary>
    /// Provides the ISO 15765-2 Network Layer address formats and settings.
    /// </summary>
    class NamespaceDoc
    {
    }
}
