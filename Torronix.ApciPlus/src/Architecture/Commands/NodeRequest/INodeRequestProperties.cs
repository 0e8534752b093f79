namespace Torronix.ApciPlus.Architecture.Commands.NodeRequest
{
    /// <summary>
    /// Architecture specific choice of what a node request reads from each node.
    /// </summary>
    public interface INodeRequestProperties
    {
    }
}
