/*
 * Declares the sampled history of one parameter as MonitorSample items that can be indexed and
 * enumerated, with views of the changed values, the latest change and the most recent OK sample.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Commands.ParameterMonitoring;

namespace Torronix.ApciPlus.Architecture.Entities
{
  public interface IParameterHistory : IEnumerable<MonitorSample>
  {
    MonitorSample this[int index] { get; }

    int Count { get; }

    IParameter Parameter { get; }

    List<MonitorSample> ChangedValues { get; }

    MonitorSample LatestChange { get; }

    MonitorSample MostRecentOkSample { get; }

    DateTime GetStartTime();
  }
}
