/*
 * Adds a read-only parameter binding to the base parameter interface.
 */
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Tea2.Entities
{
  public interface IParameterEx : IParameter
  {
    IParameterBinding ParameterBinding { get; }
  }
}
