/*
 * Declares the one flag reported after setting ECU normal mode: whether the login status is
 * unknown.
 */
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.Architecture.Results
{
  public interface ISetEcuNormalModeResults
  {
    bool LoginStatusUnknown { get; }
  }
}
