namespace Torronix.ApciPlus.Architecture.Entities
{
  /// <summary>
  /// Public stuff for a fault.
  /// </summary>
  public interface IFault : IElement
  {
    IFaultId Id { get; }
  }
}
