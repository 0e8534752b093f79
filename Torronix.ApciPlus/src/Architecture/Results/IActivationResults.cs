/*
 * Declares activation results: a standard result set that also carries one ActivationErrorCode.
 */
using System.Collections;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Architecture.Results
{
  public interface IActivationResults : IResults, IEnumerable
  {
    ActivationErrorCode Code { get; }
  }
}
