/*
 * Exposes the averaged BrAverage and CsAverage values; Reset clears them.
 */
namespace Torronix.ApciPlus.Communication.Iso15765.NetworkLayer
{
  public interface IStatistics
  {
    void Reset();
    uint BrAverage { get; }
    uint CsAverage { get; }
  }
}
