/*
 * Edits the outgoing flow-control address set: clear, add or remove one address, or add all.
 */
namespace Torronix.ApciPlus.Communication.Iso15765.NetworkLayer
{
  public interface IOutgoingFlowControl
  {
    void ClearOutgoing();
    void AddOutgoing(byte sa);
    void RemoveOutgoing(byte sa);
    void AddAllOutgoing();
  }
}
