namespace Torronix.ApciPlus.Architecture.Commands.DefineDynamicDataIdentifier
{
  /// <summary>
  /// Commands for common functions on the Central Processing Units.
  /// </summary>
  [System.Runtime.CompilerServices.CompilerGenerated]
  internal class NamespaceDoc
  {
  }
}
