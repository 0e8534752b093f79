/*
 * Declares VceLog results: IVceLogMid entries and IVceLogData lists, both keyed by a byte, plus a
 * list of collected exceptions.
 */
using Torronix.ApciPlus.ApciWrapper;
using System;
using System.Collections.Generic;

namespace Torronix.ApciPlus.Architecture.Results
{
  public interface IVceLogResults
  {
    Dictionary<byte, IVceLogMid> VceLogMids
    {
      get;
    }

    Dictionary<byte, List<IVceLogData>> VceLogData
    {
      get;
    }

    List<Exception> Errors
    {
      get;
    }
  }
}
