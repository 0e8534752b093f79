namespace Torronix.ApciPlus.Architecture.Results
{
  /// <summary>
  /// Result of clearing the fault memory of one node.
  /// </summary>
  public interface IFaultClearingResult
  {
  }
}
