/*
 * Declares a parameter identifier, exposed only as a string code.
 */
namespace Torronix.ApciPlus.Architecture.Entities
{
  public interface IParameterId
  {
    string Code { get; }
  }
}
