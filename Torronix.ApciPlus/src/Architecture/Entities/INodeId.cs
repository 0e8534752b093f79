namespace Torronix.ApciPlus.Architecture.Entities
{
  /// <summary>
  /// This interface needs to be exposed through here, but still stay internal
  /// </summary>
  public interface INodeId
  {
    /// <summary>
    /// Returns INodeId itself, unlike IElement.Clone, so callers need no cast.
    /// </summary>
    INodeId Clone();
  }
}
