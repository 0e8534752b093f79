/*
 * Exposes the basic and the advanced flow-control service objects.
 */
namespace Torronix.ApciPlus.Communication.Iso15765.NetworkLayer
{
  public interface IFlowControlServices
  {
    IAdvancedFlowControl AdvancedFlowControl { get; }
    IFlowControl FlowControl { get; }
  }
}
