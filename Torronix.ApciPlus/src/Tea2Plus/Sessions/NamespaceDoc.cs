namespace Torronix.ApciPlus.Tea2Plus.Sessions
{
    /// <summary>
    /// The Tea2Plus session namespace contains all session classes for the framework.
    /// </summary>
    class NamespaceDoc
    {
    }
}
