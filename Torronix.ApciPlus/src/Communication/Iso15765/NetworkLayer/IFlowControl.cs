/*
 * Lets callers clear the flow-control list or add one AI entry.
 */
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso15765.NetworkLayer
{
  public interface IFlowControl
  {
    void Clear();
    void Add(AI ai);
  }
}
