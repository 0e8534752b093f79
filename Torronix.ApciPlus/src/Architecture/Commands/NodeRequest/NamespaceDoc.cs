namespace Torronix.ApciPlus.Architecture.Commands.NodeRequest
{
    /// <summary>
    /// Provides classes associated with requesting available target nodes. This namspace supports
    /// requesting both all nodes, single nodes and multiple nodes. 
    /// </summary>
    class NamespaceDoc
    {
    }
}
