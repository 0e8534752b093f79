/*
 * Declares a fingerprint as raw bytes, with a tester identity and date that callers can set.
 */
using System;

namespace Torronix.ApciPlus.Architecture.Entities
{
  public interface IFingerprint
  {
    Byte[] Data { get; }

    String TesterIdentity { get; set; }

    DateTime Date { get; set; }
  }
}
