using System;
using Torronix.ApciPlus.Architecture.Commands.FileTransfer;

namespace Torronix.ApciPlus.Architecture.Results
{
  /// <summary>
  /// Result for one file transfer entity; check Error before using the entity.
  /// </summary>
  public interface IFileTransferEntityResult
  {
    /// <summary>
    /// The file transfer entity corresponding to the """ID"""
    /// </summary>
    IFileTransferEntity FileTransferEntity { get; }

    /// <summary>
    /// Exceptions otherwise not come through
    /// </summary>
    Exception Error { get; }
  }
}
