/*
 * Declares fingerprint results as an untyped enumerable that can fill a given node.
 */
using System.Collections;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Architecture.Results
{
  public interface IFingerprintResults : IResults, IEnumerable
  {
    void Fill(INode node);
  }
}
