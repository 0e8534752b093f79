namespace Torronix.ApciPlus.Communication.Iso15765.NetworkLayer
{
  /// <summary>
  /// Flow control by address byte: incoming messages by their target address and outgoing
  /// messages by their source address.
  /// </summary>
  public interface IAdvancedFlowControl : IIncomingFlowControl, IOutgoingFlowControl
  {
  }
}
