/*
 * Exposes a network layer's timing settings and timing statistics together.
 */
namespace Torronix.ApciPlus.Communication.Iso15765.NetworkLayer
{
  public interface ITimeable
  {
    ITiming Timing { get; }
    IStatistics Statistics { get; }
  }
}
