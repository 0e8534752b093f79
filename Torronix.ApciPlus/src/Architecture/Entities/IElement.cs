namespace Torronix.ApciPlus.Architecture.Entities
{
  /// <summary>
  /// reusable type among higher-level entities that implement varying, but related, interfaces
  /// </summary>
  public interface IElement
  {
    /// <summary>
    /// Returns object, so callers must cast the copy to the concrete entity type.
    /// </summary>
    object Clone();
  }
}
