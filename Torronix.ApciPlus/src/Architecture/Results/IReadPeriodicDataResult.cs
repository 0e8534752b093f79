namespace Torronix.ApciPlus.Architecture.Results
{
  /// <summary>
  /// Result of reading periodic data.
  /// </summary>
  public interface IReadPeriodicDataResult
  {
  }
}
