namespace Torronix.ApciPlus.Architecture.Results
{
  /// <summary>
  /// Result of defining a dynamic data identifier.
  /// </summary>
  public interface IDefineDynamicDataIdentifierResult
  {
  }
}
