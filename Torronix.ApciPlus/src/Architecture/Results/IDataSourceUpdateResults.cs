namespace Torronix.ApciPlus.Architecture.Results
{
  /// <summary>
  /// Results of updating the data sources.
  /// </summary>
  public interface IDataSourceUpdateResults
  {
  }
}
