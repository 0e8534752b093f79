namespace Torronix.ApciPlus.Architecture.Commands.BroadcastControl
{
  /// <summary>
  /// Commands for common functions on the Central Processing Units.
  /// </summary>
  [System.Runtime.CompilerServices.CompilerGenerated]
  internal class NamespaceDoc
  {
  }
}
