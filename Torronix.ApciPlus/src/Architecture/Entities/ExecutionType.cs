/*
 * Marks whether an on-vehicle test definition runs synchronously or asynchronously.
 */
namespace Torronix.ApciPlus.Architecture.Entities
{
  public enum ExecutionType
  {
    Synchronous,
    Asynchronous
  }
}
