/*
 * Lists how a parameter may be accessed: read only, write only or both.
 */
using System;

namespace Torronix.ApciPlus.Architecture.Entities
{
  [Serializable]
  public enum AccessModeType { ReadOnly, WriteOnly, ReadWrite };
}
