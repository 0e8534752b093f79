namespace Torronix.ApciPlus.Architecture.Results
{
  /// <summary>
  /// Result of reading the faults of one node.
  /// </summary>
  public interface IFaultRequestResult
  {
  }
}
