namespace Torronix.ApciPlus.Tea2Plus.Statistics
{
    /// <summary>
    /// The Tea2Plus Statistics namespace contains objects that hold statistics 
    /// about the programming sequence.
    /// </summary>
    class NamespaceDoc
    {
    }
}
