namespace Torronix.ApciPlus.Tea2.ValueRecord
{
    /// <summary>
    ///     Namespace helper class for documentation.
    /// </summary>
    internal class NamespaceDoc
    {
    }
}
