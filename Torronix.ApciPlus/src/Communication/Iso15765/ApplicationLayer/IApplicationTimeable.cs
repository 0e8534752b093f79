/*
 * Declares one interface for reading and changing application-layer timing and session handling,
 * and one for exposing such settings from another object.
 */
namespace Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer
{
  public interface IApplicationLayerable
  {
    IApplicationTimeable ApplicationLayerSettings { get; }
  }

  public interface IApplicationTimeable
  {
    TimingParameters SetTiming(TimingParameters param);
    TimingParameters GetTiming();
    bool AutomaticSessionHandling { get; set; }
    void ApplySettings(IConnection connection);
  }
}
