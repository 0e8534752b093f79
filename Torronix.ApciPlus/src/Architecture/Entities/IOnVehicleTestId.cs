/*
 * Declares the identifier of an on-vehicle test, exposed only as a string code.
 */
namespace Torronix.ApciPlus.Architecture.Entities
{
  public interface IOnVehicleTestId
  {
    string Code { get; }
  }
}
