namespace Torronix.ApciPlus.Architecture.Results
{
  /// <summary>
  /// Results of a file transfer, one for each transferred file.
  /// </summary>
  public interface IFileTransferResults
  {
  }
}
