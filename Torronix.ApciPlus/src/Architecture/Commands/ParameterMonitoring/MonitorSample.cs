/*
 * Holds one monitoring sample taken at a timestamp: either a value record or the exception raised
 * while reading it, depending on which constructor was used.
 */
using System;
using Torronix.ApciPlus.Architecture.ValueRecord;

namespace Torronix.ApciPlus.Architecture.Commands.ParameterMonitoring
{

  public class MonitorSample
  {
    public readonly IValueRecord Value;
    public readonly ulong TimeStamp;
    public readonly Exception Error;

    public MonitorSample(IValueRecord value, ulong timeStamp)
    {
      Value = value;
      TimeStamp = timeStamp;
    }

    public MonitorSample(Exception error, ulong timeStamp)
    {
      Error = error;
      TimeStamp = timeStamp;
    }

    public bool HasValue()
    {
      return Value != null;
    }

    public bool HasError()
    {
      return Error != null;
    }
  }
}
