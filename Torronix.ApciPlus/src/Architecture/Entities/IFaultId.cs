namespace Torronix.ApciPlus.Architecture.Entities
{
  /// <summary>
  /// Architecture specific identity of a fault, used as the key of a fault collection.
  /// </summary>
  public interface IFaultId
  {
  }
}
