/*
 * Declares a holder of fingerprints as an IIndexable list; INode keeps a list of these.
 */
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Architecture.Entities
{
  public interface IFingerprints
  {
    IIndexable<IFingerprint> FingerprintList { get; }
  }
}
