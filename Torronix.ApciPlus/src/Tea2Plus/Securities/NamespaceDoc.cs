namespace Torronix.ApciPlus.Tea2Plus.Securities
{
    /// <summary>
    /// The Tea2Plus Securities namespace contains all security classes for the framework.
    /// </summary>
    class NamespaceDoc
    {
    }
}
