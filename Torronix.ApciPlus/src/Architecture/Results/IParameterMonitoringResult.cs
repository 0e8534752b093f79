namespace Torronix.ApciPlus.Architecture.Results
{
  /// <summary>
  /// The parameter histories collected by a parameter monitoring.
  /// </summary>
  public interface IParameterMonitoringResult
  {
  }
}
