namespace Torronix.ApciPlus.Architecture.Commands.NodeRequest
{
    /// <summary>
    /// Filter that chooses which nodes a node request looks for.
    /// </summary>
    public interface INodeRequestFilter : IFilter
    {
    }
}
